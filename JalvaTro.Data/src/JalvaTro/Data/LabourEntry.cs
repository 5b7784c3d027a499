/*
 * Labour line in a day's labour section, linked to its header by LabourHeaderId and Header, with
 * author and edit-permission flags.
 */
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Data.Classes;

namespace JalvaTro.Data
{
	public class LabourEntry : BaseEditableSyncModel, IHaveIsAuthor, IHaveHoursAfterLegalDeadline
	{
		public LabourEntry()
		{ }

		public LabourEntry(int id)
		{
			Id = id;
		}

		public int LabourHeaderId { get; set; }

		public string Name { get; set; }

		public string Profession { get; set; }

		public string Contractor { get; set; }

		public double? Quantity { get; set; }

		public double? Hours { get; set; }

		public bool IsAuthor { get; set; }

		/// <summary>
		/// The author fields can only be assigned inside this assembly.
		/// </summary>
		public int AuthorId { get; internal set; }

		public string AuthorName { get; internal set; }

		public bool CanChange { get; set; }

		public LabourHeader Header { get; set; }

		/// <summary>
		/// A null Name shows as an empty string.
		/// </summary>
		public override string ToString()
		{
			return (Name ?? string.Empty).ToString();
		}
	}
}
