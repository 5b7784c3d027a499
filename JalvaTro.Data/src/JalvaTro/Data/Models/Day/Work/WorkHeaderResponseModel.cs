/*
 * Work header for one section and date, holding the entries and a CanChange flag; DayId and Id are
 * nullable.
 */
using System;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Work
{
    public class WorkHeaderResponseModel
    {
        public int SectionId { get; set; }

        public DateTime Date { get; set; }
        public int? DayId { get; set; }
        public int? Id { get; set; }
        public string Description { get; set; }

        public WorkEntriesResponseModel WorkEntries { get; set; }
        public bool CanChange { get; set; }
    }
}
