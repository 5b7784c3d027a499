/*
 * Holds work entries with a TotalCount that is kept separately from the Items array.
 */
using GalroVan.Data.Models;
using Newtonsoft.Json;

namespace JalvaTro.Data.Models.Day.Work
{
    public class WorkEntriesResponseModel
    {
        public int TotalCount { get; set; }
        public WorkEntryResponseModel[] Items { get; set; }
    }
}
