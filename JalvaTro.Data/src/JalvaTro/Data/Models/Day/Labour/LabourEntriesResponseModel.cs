/*
 * Holds labour entries with a TotalCount that is kept separately from Items.
 */
using Newtonsoft.Json;

namespace JalvaTro.Data.Models.Day.Labour
{
    public class LabourEntriesResponseModel
    {
        public int TotalCount { get; set; }
        public LabourEntryResponseModel[] Items { get; set; }
    }
}
