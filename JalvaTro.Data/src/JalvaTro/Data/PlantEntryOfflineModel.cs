/*
 * SQLite row for a plant line, tied to its header row by the ForeignKey on PlantHeaderId, and
 * adding HoursAfterLegalDeadline.
 */
using GalroVan.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class PlantEntryOfflineModel : BaseOfflineSyncModel, IHaveIsAuthor
	{
		[ForeignKey(typeof(PlantHeaderOfflineModel))]
		public int PlantHeaderId { get; set; }

		public string Name { get; set; }

		public string Contractor { get; set; }

		public string Crew { get; set; }

		public double? Quantity { get; set; }

		public double? Hours { get; set; }

		public bool IsAuthor { get; set; }

		public int AuthorId { get; internal set; }

		public string AuthorName { get; internal set; }

		/// <summary>
		/// Only this assembly can set CanChange here, unlike the public setter on PlantEntry.
		/// </summary>
		public bool CanChange { get; internal set; }

		public int? HoursAfterLegalDeadline {  get; set; }


		/// <summary>
		/// ManyToOne lets the extensions load the header row from PlantHeaderId.
		/// </summary>
		[ManyToOne]
		public PlantHeaderOfflineModel PlantHeader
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
