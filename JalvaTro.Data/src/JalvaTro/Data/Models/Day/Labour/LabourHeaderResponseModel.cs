/*
 * Labour header for one section and date, holding the entries and a CanChange flag; DayId and Id
 * are nullable.
 */
using System;

namespace JalvaTro.Data.Models.Day.Labour
{
    public class LabourHeaderResponseModel
    {
        public int SectionId { get; set; }

        public DateTime Date { get; set; }
        public int? DayId { get; set; }
        public int? Id { get; set; }
        public string Description { get; set; }

        public LabourEntriesResponseModel LabourEntries { get; set; }
        public bool CanChange { get; set; }
    }
}
