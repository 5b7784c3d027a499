/*
 * SQLite row for a work item, tied to its header row by foreign key. The location is flattened
 * into columns, and attachments and marks are kept out of the table.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data.Models;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class WorkEntryOfflineModel : BaseOfflineSyncModel, IHaveIsAuthor
	{
		[ForeignKey(typeof(WorkHeaderOfflineModel))]
		public int WorkHeaderId { get; set; }

        public string Description { get; set; }

        public string Contractor { get; set; }

		public double? Quantity { get; set; }

        public string Unit { get; set; }

        public bool IsAuthor { get; set; }

		public int AuthorId { get; set; }

		public string AuthorName { get; set; }

		public int LinkedTicketsCount { get; set; }

        public int? HoursAfterLegalDeadline { get; set; }

		public bool CanChange { get; set; }

		/// <summary>
		/// These five nullable columns have the same types as EntryLocation's members.
		/// </summary>
		public double? Longtitude { get; set; }

		public double? Latitude { get; set; }

		public double? Accuracy { get; set; }

		public LocationSource? LocationSource { get; set; }

		public DateTimeOffset? GPSTime { get; set; }

		public int? DrawingId { get; set; }

		public int? CostEstimateItemId { get; set; }

		public string CostEstimateItemName { get; set; }

		public int? StructureNodeId { get; set; }

		public string StructureNodeName { get; set; }

		public string StructureNodeFullName { get; set; }

		/// <summary>
		/// SQLite neither stores nor reads ignored members such as this one and Attachments below,
		/// so they are null after a load until set in memory.
		/// </summary>
		[Ignore]
		public List<DrawingMarkOfflineModel> Marks { get; set; }

		/// <summary>
		/// ManyToOne lets the extensions load the header row from WorkHeaderId.
		/// </summary>
		[ManyToOne]
		public WorkHeaderOfflineModel WorkHeader
		{
			get;
			set;
		}

		[Ignore]
		public List<EntryAttachmentOfflineModel> Attachments { get; set; }
	}
}
