/*
 * Material line in a day's material section, with owner, delivery number, quantity and unit,
 * linked to its header by MaterialHeaderId and Header.
 */
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Data.Classes;

namespace JalvaTro.Data
{
    public class MaterialEntry : BaseEditableSyncModel, IHaveIsAuthor, IHaveHoursAfterLegalDeadline
	{
		public MaterialEntry()
		{ }

		public MaterialEntry(int id)
		{
			Id = id;
		}

		public int MaterialHeaderId { get; set; }

		public string Name { get; set; }

		public string Contractor { get; set; }

		public string Owner { get; set; }

		public string DeliveryNumber { get; set; }

        public double? Quantity { get; set; }
        
        public string Unit { get; set; }

        public bool IsAuthor { get; set; }

		/// <summary>
		/// The author fields can only be assigned inside this assembly.
		/// </summary>
		public int AuthorId { get; internal set; }

		public string AuthorName { get; internal set; }

		public bool CanChange { get; set; }

		public MaterialHeader Header { get; set; }

		/// <summary>
		/// A null Name gives an empty string, so displays never receive null.
		/// </summary>
		public override string ToString()
		{
			return (Name ?? string.Empty).ToString();
		}
	}
}
