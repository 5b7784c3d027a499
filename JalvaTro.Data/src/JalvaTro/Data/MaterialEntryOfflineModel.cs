/*
 * SQLite row for a material line, tied to its header row by the ForeignKey on MaterialHeaderId,
 * and adding HoursAfterLegalDeadline.
 */
using GalroVan.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class MaterialEntryOfflineModel : BaseOfflineSyncModel, IHaveIsAuthor
	{
		[ForeignKey(typeof(MaterialHeaderOfflineModel))]
		public int MaterialHeaderId { get; set; }

		public string Name { get; set; }

		public string Contractor { get; set; }

		public string Owner { get; set; }

		public string DeliveryNumber { get; set; }

        public double? Quantity { get; set; }

        public string Unit { get; set; }

        public bool IsAuthor { get; set; }

		public int AuthorId { get; internal set; }

		public string AuthorName { get; internal set; }

		/// <summary>
		/// Only this assembly can set CanChange here, unlike the public setter on MaterialEntry.
		/// </summary>
		public bool CanChange { get; internal set; }

		public int? HoursAfterLegalDeadline {  get; set; }


		/// <summary>
		/// ManyToOne lets the extensions load the header row from MaterialHeaderId.
		/// </summary>
		[ManyToOne]
		public MaterialHeaderOfflineModel MaterialHeader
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
