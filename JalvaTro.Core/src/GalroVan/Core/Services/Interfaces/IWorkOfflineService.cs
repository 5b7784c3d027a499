using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Local store for work headers and entries. DeleteEntryAsync and DeleteDayDataAsync remove
    /// attachments by default, and withAttachments=false keeps them. DeleteDayDataAsync can also be
    /// given an explicit list of entries, which is null by default. StoreHeaderEntriesAsync updates
    /// the last sync time of the entries only when its flag is true. GetHeaderAsync loads the child
    /// entries by default.
    /// </summary>
    public interface IWorkOfflineService : IBaseSyncOfflineService
    {
        Task<WorkHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);

        Task DeleteEntryAsync(WorkEntry entry, bool withAttachments = true);

        Task StoreEntryAsync(WorkEntry entry, DateTime? syncDateTime = null);

        Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments = true, List<WorkEntry> entries = null);

        Task<WorkHeader> GetHeaderAsync(int id);

        /// <summary>
        ///     Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="entry">Entry.</param>
        Task<WorkEntry> GetEntryAsync(WorkEntry entry);

        /// <summary>
        /// Gets the changed entries identifiers.
        /// </summary>
        /// <returns>The changed entries identifiers.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);

        /// <summary>
        ///     Stores the header async.
        /// </summary>
        /// <returns>The header async.</returns>
        /// <param name="workHeader">Work header.</param>
        Task StoreHeaderAsync(WorkHeader workHeader);

        /// <summary>
        ///     Stores the header entries async.
        /// </summary>
        /// <returns>The header entries async.</returns>
        /// <param name="updateEntriesLastSyncDateTime">If set to <c>true</c> update entry last sync date time.</param>
        /// <param name="workHeader">Work header.</param>
        Task StoreHeaderEntriesAsync(WorkHeader workHeader, bool updateEntriesLastSyncDateTime = false);

        /// <summary>
        /// Gets the work entry units async.
        /// </summary>
        /// <returns>The work entry units async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="crew">Crew.</param>
        /// <param name="allRecords">Determine retreive all records or with criteria</param>
        Task<List<string>> GetWorkEntryUnitsAsync(Section section, string crew,bool allRecords);
        /// <summary>
        /// Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="id">Identifier.</param>
        Task<WorkEntry> GetEntryAsync(int id);

        /// <summary>
        /// Syncs the delete entry async.
        /// </summary>
        /// <returns>The delete entry async.</returns>
        /// <param name="entry">Entry.</param>
        Task SyncDeleteEntryAsync(WorkEntry entry);

        /// <summary>
        /// Gets the local changed sections async.
        /// </summary>
        /// <returns>The local changed sections async.</returns>
        Task<List<Section>> GetLocalChangedSections();
    }
}
