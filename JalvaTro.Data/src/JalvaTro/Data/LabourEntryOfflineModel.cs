/*
 * SQLite row for a labour line that references its header row through LabourHeaderId and adds
 * HoursAfterLegalDeadline as a stored column.
 */
using GalroVan.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class LabourEntryOfflineModel : BaseOfflineSyncModel, IHaveIsAuthor
	{
		[ForeignKey(typeof(LabourHeaderOfflineModel))]
		public int LabourHeaderId { get; set; }

		public string Name { get; set; }

		public string Profession { get; set; }

		public string Contractor { get; set; }

		public double? Quantity { get; set; }

		public double? Hours { get; set; }

		public bool IsAuthor { get; set; }

		public int AuthorId { get; internal set; }

		public string AuthorName { get; internal set; }

		public int? HoursAfterLegalDeadline { get; set; }

		public bool CanChange { get; internal set; }

		/// <summary>
		/// SQLite ignores this property. Unlike the header on the material and plant rows it is not
		/// marked ManyToOne, so the extensions neither store nor load it.
		/// </summary>
		[Ignore]
		public LabourHeaderOfflineModel LabourHeader
		{
			get;
			set;
		}

		public override string ToString()
		{
			return (Name ?? string.Empty).ToString();
		}
	}
}
