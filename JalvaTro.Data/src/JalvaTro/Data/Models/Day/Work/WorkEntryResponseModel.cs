/*
 * One work entry as returned. It carries description, quantity and unit, author details,
 * attachments, deadline and permission data, an optional position, and nullable links to a
 * drawing, cost estimate item and structure node with marks.
 */
using System;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Work
{
    public class WorkEntryResponseModel
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Contractor { get; set; }
        public double? Quantity { get; set; }
        public string Unit { get; set; }

        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public bool IsAuthor { get; set; }
        public string AuthorPicture { get; set; }
        
        /// <summary>
        /// Attachments use the response shape that EntryAttachmentMapper turns into EntryAttachment
        /// objects.
        /// </summary>
        public EntryAttachments.EntryAttachmentResponseModel[] Attachments { get; set; }
        public int LinkedTicketsCount { get; set; }

        public int? HoursAfterLegalDeadline { get; set; }
        public bool CanChange { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
        
        /// <summary>
        /// Each position field is nullable, so an entry may carry no location at all.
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
        public int? CostEstimateItemId { get; set; }
        public string CostEstimateItemName { get; set; }
        public int? StructureNodeId { get; set; }
        public string StructureNodeName { get; set; }
        public string StructureNodeFullName { get; set; }
        public System.Collections.Generic.IList<Mark> Marks { get; set; }
    }
}
