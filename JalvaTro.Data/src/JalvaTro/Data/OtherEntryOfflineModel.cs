/*
 * SQLite row for an other entry. It keeps lock columns through LockableEntry, links to its header
 * row by foreign key and flattens the location into columns. Object graphs such as author,
 * attachments, referenced entry and marks are marked Ignore, so they live outside this table.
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
	public class OtherEntryOfflineModel : LockableEntry, IHaveIsAuthor
	{
		[ForeignKey(typeof(OtherHeaderOfflineModel))]
		public int OtherHeaderId { get; set; }

        public string Description { get; set; }

        public string Contractor { get; set; }

        /// <summary>
        /// ManyToOne lets the extensions resolve the header row from OtherHeaderId.
        /// </summary>
        [ManyToOne]
        public OtherHeaderOfflineModel OtherHeader { get; set; }

		public int? CategoryId { get; set; }

		public string Specification { get; set; }

        public bool IsAuthor { get; set; }

		public string AuthorName { get; set; }

		public int AuthorId { get; set; }

		/// <summary>
		/// SQLite neither stores nor reads ignored members, so they are null after a load until
		/// they are set in memory.
		/// </summary>
		[Ignore]
		public DiaryUser Author { get; set; }

		[Ignore]
		public byte[] AuthorPicture { get; set; }

		public int? PatternOtherEntryId { get; set; }

		[Ignore]
		public List<EntryAttachmentOfflineModel> Attachments { get; set; }

		[Ignore]
		public string CategoryName { get; set; }

		/// <summary>
		/// Holds the online OtherEntry type rather than an offline row, and is never persisted.
		/// </summary>
		[Ignore]
		public OtherEntry ReferencedOtherEntry { get; set; }

		public int? ReferencedOtherEntryId { get; set; }

		public string ReferencedAuthorName { get; set; }

		public string ReferencedAuthorEmail { get; set; }

		public string ReferencedAuthorPersonRoleName { get; set; }

		public DateTime? ReferencedOtherEntryDate { get; set; }

		public string ReferencedDescription { get; set; }

		public int? CopiedEntryId { get; set; }

		public int? HoursAfterLegalDeadline { get; set; }

		public bool CanChangeEntry { get; set; }

		public bool LockedByAuthorizedConvertedReport { get; set; }

		public int NotificationsCount { get; set; }

		public DateTime? LastSyncDateTime { get; set; }

		/// <summary>
		/// The location is flattened into these five nullable columns, which have the same types as
		/// EntryLocation's members.
		/// </summary>
		public double? Longtitude { get; set; }

		public double? Latitude { get; set; }

		public double? Accuracy { get; set; }

		public LocationSource? LocationSource { get; set; }

		public DateTimeOffset? GPSTime { get; set; }

		public int? DrawingId { get; set; }

		public int? StructureNodeId { get; set; }

		public string StructureNodeName { get; set; }

		public string StructureNodeFullName { get; set; }

		[Ignore]
		public List<DrawingMarkOfflineModel> Marks { get; set; }
	}
}
