/*
 * Holds plant entries with a TotalCount that is kept separately from Items.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
    public class PlantEntriesResponseModel
    {
        public int TotalCount { get; set; }
        public PlantEntryResponseModel[] Items { get; set; }
    }
}
