/*
 * Material header for one section and date, holding the entries and a CanChange flag; DayId and Id
 * are nullable.
 */
using System;

namespace JalvaTro.Data.Models.Day.Material
{
    public class MaterialHeaderResponseModel
    {
        public int SectionId { get; set; }

        public DateTime Date { get; set; }
        public int? DayId { get; set; }
        public int? Id { get; set; }
        public string Description { get; set; }

        public MaterialEntriesResponseModel MaterialEntries { get; set; }
        public bool CanChange { get; set; }
    }
}
