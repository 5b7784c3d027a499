using GalroVan.Data.Classes;

namespace JalvaTro.Data.Models.Day
{
    /// <summary>
    /// Result of copying day entries.
    /// </summary>
    public class DuplicateDayEntriesResponseModel
    {
        /// <summary>
        /// The number of duplicated entries by this request.
        /// </summary>
        public int DuplicatedEntriesCount { get; set; }
    }
}
