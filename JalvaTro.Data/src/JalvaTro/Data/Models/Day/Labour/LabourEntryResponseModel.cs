/*
 * One labour entry as returned, with its values, author details and edit metadata; Quantity and
 * Hours are nullable.
 */
using System;

namespace JalvaTro.Data.Models.Day.Labour
{
    public class LabourEntryResponseModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Profession { get; set; }
        public string Contractor { get; set; }
        public double? Quantity { get; set; }
        public double? Hours { get; set; }

        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        /// <summary>
        /// IsAuthor is its own flag and is not derived from AuthorId here.
        /// </summary>
        public bool IsAuthor { get; set; }
        public string AuthorPicture { get; set; }

        public int? HoursAfterLegalDeadline { get; set; }
        public bool CanChange { get; set; }
        /// <summary>
        /// Nullable, so an absent timestamp is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
    }
}
