/*
 * Declares local storage for material data, extending IBaseSyncOfflineService. Headers are read by
 * Section and date or by id, and entries by id or from an existing entry. Entries can be stored,
 * deleted and sync-deleted, and changed headers, entry ids and sections can be listed. It
 * parallels the labour offline contract but has no header id update.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IMaterialOfflineService : IBaseSyncOfflineService
    {
        Task DeleteDayDataAsync(DateTime date, Section section);
        Task DeleteEntryAsync(MaterialEntry entry);
        /// <summary>
        /// withChildren defaults to true unless false is passed.
        /// </summary>
        Task<MaterialHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);
        Task<MaterialHeader> GetHeaderAsync(int id, Section section);
        Task StoreEntryAsync(MaterialEntry entry, DateTime? syncDateTime = default(DateTime?));
        Task StoreHeaderAsync(MaterialHeader header);
        Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit, bool allRecords);
        Task<MaterialEntry> GetEntryAsync(MaterialEntry entry);
        Task<MaterialEntry> GetEntryAsync(int id);
        Task SyncDeleteEntryAsync(MaterialEntry entry);
        Task<List<MaterialHeader>> GetChangedHeaders(Section section = null);
        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);
        /// <summary>
        /// updateEntriesLastSyncDateTime defaults to false for a plain call.
        /// </summary>
        Task StoreHeaderEntriesAsync(MaterialHeader materialHeader, bool updateEntriesLastSyncDateTime = false);
        Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);
        Task<List<Section>> GetLocalChangedSections();
    }
}
