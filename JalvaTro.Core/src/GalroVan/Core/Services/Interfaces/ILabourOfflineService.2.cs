/*
 * Declares local storage for labour data, extending IBaseSyncOfflineService. Headers are fetched
 * by Section and date or by id, and entries by id or from an existing entry. Both are stored,
 * deleted and queried for pending changes, and the change queries take optional Section and date
 * filters that default to null.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ILabourOfflineService : IBaseSyncOfflineService
    {
        Task DeleteDayDataAsync(DateTime date, Section section);

        Task DeleteEntryAsync(LabourEntry entry);

        /// <summary>
        /// withChildren defaults to true unless false is passed.
        /// </summary>
        Task<LabourHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);
        Task<LabourHeader> GetHeaderAsync(int id, Section section);

        Task StoreEntryAsync(LabourEntry entry, DateTime? syncDateTime = default(DateTime?));

        Task StoreHeaderAsync(LabourHeader header);
        Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords);
        Task<LabourEntry> GetEntryAsync(LabourEntry entry);
        Task<LabourEntry> GetEntryAsync(int id);
        Task SyncDeleteEntryAsync(LabourEntry entry);
        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);
        Task<List<LabourHeader>> GetChangedHeaders(Section section = null);
        /// <summary>
        /// updateEntriesLastSyncDateTime defaults to false for a plain call.
        /// </summary>
        Task StoreHeaderEntriesAsync(LabourHeader labourHeader, bool updateEntriesLastSyncDateTime = false);
        Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);
        Task<List<Section>> GetLocalChangedSections();
        /// <summary>
        /// Takes the header together with its previous id as a separate int.
        /// </summary>
        Task UpdateHeaderId(LabourHeader header, int oldId);
    }
}
