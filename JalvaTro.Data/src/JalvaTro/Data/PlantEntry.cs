/*
 * Plant line in a day's plant section, with crew, quantity and hours, linked to its header by
 * PlantHeaderId and Header.
 */
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Data.Classes;

namespace JalvaTro.Data
{
    public class PlantEntry : BaseEditableSyncModel, IHaveIsAuthor, IHaveHoursAfterLegalDeadline
	{
		public PlantEntry()
		{ }

		public PlantEntry(int id)
		{
			Id = id;
		}

		public int PlantHeaderId { get; set; }

		public string Name { get; set; }

		public string Contractor { get; set; }

		public string Crew { get; set; }

		public double? Quantity { get; set; }

		public double? Hours { get; set; }

        public bool IsAuthor { get; set; }

		/// <summary>
		/// The author fields can only be assigned inside this assembly.
		/// </summary>
		public int AuthorId { get; internal set; }

		public string AuthorName { get; internal set; }

		public bool CanChange { get; set; }

		public PlantHeader Header { get; set; }

		/// <summary>
		/// A null Name shows as an empty string.
		/// </summary>
		public override string ToString()
		{
			return (Name ?? string.Empty).ToString();
		}
	}
}
