/*
 * Holds material entries with a TotalCount that is kept separately from Items.
 */
namespace JalvaTro.Data.Models.Day.Material
{
    public class MaterialEntriesResponseModel
    {
        public int TotalCount { get; set; }
        public MaterialEntryResponseModel[] Items { get; set; }
    }
}
