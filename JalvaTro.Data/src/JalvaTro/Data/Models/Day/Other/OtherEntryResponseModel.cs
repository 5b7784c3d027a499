/*
 * One other entry as returned. It bundles the entry's text and category, its author and lock
 * state, attachments, a referenced entry's summary, signatures, deadline and permission flags, and
 * a location with drawing, structure node and marks.
 */
using System;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Other
{
    public class OtherEntryResponseModel
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string Specification { get; set; }
        public string Description { get; set; }
        public string Contractor { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }

        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorPersonRoleName { get; set; }
        public LockInfo LockInfo { get; set; }
        public bool IsAuthor { get; set; }
        public string AuthorPicture { get; set; }

        /// <summary>
        /// Attachments use the response shape that EntryAttachmentMapper turns into EntryAttachment
        /// objects.
        /// </summary>
        public EntryAttachments.EntryAttachmentResponseModel[] Attachments { get; set; }
        /// <summary>
        /// This id and the Referenced fields below are nullable or strings, so an entry with no
        /// reference carries nulls here, while ReferencesCount is a plain int.
        /// </summary>
        public int? ReferencedOtherEntryId { get; set; }
        public string ReferencedAuthorName { get; set; }
        public string ReferencedAuthorEmail { get; set; }
        public string ReferencedAuthorPersonRoleName { get; set; }
        public DateTime? ReferencedOtherEntryDate { get; set; }
        public string ReferencedDescription { get; set; }
        public int ReferencesCount { get; set; }
        public int LinkedTicketsCount { get; set; }
        public SignatureResponseModel[] Signatures { get; set; }

        public int? PatternOtherEntryId { get; set; }
        public int? HoursAfterLegalDeadline { get; set; }
        public bool CanChange { get; set; }
        /// <summary>
        /// Nullable bool, so null stays distinct from false.
        /// </summary>
        public bool? LockedByAuthorizedConvertedReport { get; set; }
        public int NotificationsCount { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Longitude, Latitude, Accuracy, source and GPS time are each nullable, so an entry may
        /// carry no position.
        /// </summary>
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public double? Accuracy { get; set; }
        public LocationSource? LocationSource { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the offset of the GPS reading, unlike the DateTime fields above.
        /// </summary>
        public DateTimeOffset? GPSTime { get; set; }
        public int? DrawingId { get; set; }
        public int? StructureNodeId { get; set; }
        public string StructureNodeName { get; set; }
        public string StructureNodeFullName { get; set; }
        public System.Collections.Generic.IList<Mark> Marks { get; set; }
    }
}
