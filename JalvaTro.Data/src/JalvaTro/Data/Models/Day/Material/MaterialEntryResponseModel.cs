/*
 * One material entry as returned, with its details, a nullable quantity and unit, author details
 * and edit metadata.
 */
using System;

namespace JalvaTro.Data.Models.Day.Material
{
    public class MaterialEntryResponseModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Contractor { get; set; }
        public string Owner { get; set; }
        public string DeliveryNumber { get; set; }
        public double? Quantity { get; set; }
        public string Unit { get; set; }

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
