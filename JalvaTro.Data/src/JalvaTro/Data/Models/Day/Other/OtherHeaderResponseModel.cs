/*
 * Header for one section's other entries on a date, holding the entries; DayId and Id are
 * nullable, so either may be absent.
 */
using System;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Other
{
    public class OtherHeaderResponseModel
    {
        public int SectionId { get; set; }

        public DateTime Date { get; set; }
        public int? DayId { get; set; }
        public int? Id { get; set; }
        public string Description { get; set; }

        public OtherEntriesResponseModel OtherEntries { get; set; }
        public bool CanChange { get; set; }
    }
}
