/*
 * Weather header for one section and date, with author details, edit metadata and its entries held
 * directly as an array with no TotalCount wrapper.
 */
using System;

namespace JalvaTro.Data.Models.Day.Weather
{
    public class WeatherHeaderResponseModel
    {
        public int SectionId { get; set; }

        public DateTime Date { get; set; }
        public int? DayId { get; set; }
        public int? Id { get; set; }
        public string Description { get; set; }
        
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public bool IsAuthor { get; set; }
        public string AuthorPicture { get; set; }

        public WeatherEntryResponseModel[] WeatherEntries { get; set; }
        public bool CanChange { get; set; }
        
        /// <summary>
        /// Nullable, so an absent timestamp is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
    }
}
