using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Plant;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Local storage for plant headers and entries, which the sync uses. StoreEntryAsync can take a
    /// sync timestamp, and when it is left out it is null. StoreHeaderEntriesAsync changes the last
    /// sync time of the entries only when updateEntriesLastSyncDateTime is true. GetHeaderAsync
    /// loads the child entries by default, and withChildren=false skips them. SyncDeleteEntryAsync
    /// is a separate operation from DeleteEntryAsync. GetChangedEntriesIds and GetChangedHeaders
    /// both accept optional filters that are null by default. DeleteDayDataAsync takes its
    /// arguments as date first and then section, which is the reverse of the order used by the
    /// other methods here.
    /// </summary>
    public interface IPlantOfflineService : IBaseSyncOfflineService
    {
        Task DeleteDayDataAsync(DateTime date, Section section);
        Task DeleteEntryAsync(PlantEntry entry);
        Task<PlantHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);
        Task<PlantHeader> GetHeaderAsync(int id, Section section);
        Task StoreEntryAsync(PlantEntry entry, DateTime? syncDateTime = null);
        Task StoreHeaderAsync(PlantHeader header);

        /// <summary>
        ///     Retrieves the plant entry crew async.
        /// </summary>
        /// <returns>The plant entry crew async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="crew">Crew.</param>
        /// <param name="allRecords">Retrieve all record or with criteria</param>
        Task<List<string>> GetPlantEntryCrewAsync(Section section, string crew, bool allRecords);

        /// <summary>
        /// Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="entry">Entry.</param>
        Task<PlantEntry> GetEntryAsync(PlantEntry entry);

        /// <summary>
        /// Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="id">Identifier.</param>
        Task<PlantEntry> GetEntryAsync(int id);

        /// <summary>
        /// Syncs the delete entry async.
        /// </summary>
        /// <returns>The delete entry async.</returns>
        /// <param name="entry">Entry.</param>
        Task SyncDeleteEntryAsync(PlantEntry entry);

        /// <summary>
        /// Gets the changed entries identifiers.
        /// </summary>
        /// <returns>The changed entries identifiers.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);

        /// <summary>
        /// Gets the changed headers.
        /// </summary>
        /// <returns>The changed headers.</returns>
        /// <param name="section">Section.</param>
        Task<List<PlantHeader>> GetChangedHeaders(Section section = null);

        /// <summary>
        /// Stores the header entries async.
        /// </summary>
        /// <returns>The header entries async.</returns>
        /// <param name="plantHeader">Plant header.</param>
        /// <param name="updateEntriesLastSyncDateTime">If set to <c>true</c> update entries last sync date time.</param>
        Task StoreHeaderEntriesAsync(PlantHeader plantHeader, bool updateEntriesLastSyncDateTime = false);

        /// <summary>
        /// Gets the entry history async.
        /// </summary>
        /// <returns>The entry history async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="name">Name.</param>
        Task<List<PlantEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);

        /// <summary>
        /// Gets the local changed sections async.
        /// </summary>
        /// <returns>The local changed sections async.</returns>
        Task<List<Section>> GetLocalChangedSections();
    }
}
