/*
 * Holds other entries with a TotalCount that is kept separately from the Items array.
 */
using JalvaTro.Data.Models.Day.Labour;

namespace JalvaTro.Data.Models.Day.Other
{
    public class OtherEntriesResponseModel
    {
        public int TotalCount { get; set; }
        public OtherEntryResponseModel[] Items { get; set; }
    }
}
