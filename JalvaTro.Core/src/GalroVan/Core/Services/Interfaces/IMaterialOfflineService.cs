/*
 * Contract for the offline material store. It covers header lookups by section and day or by id,
 * storing headers and entries with an optional sync time, and plain and sync-aware entry deletion.
 * It also covers whole-day deletion, unit and entry history lookups, and queries for changed entry
 * ids, sections and headers. It extends IBaseSyncOfflineService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using JalvaTro.Data;
using JalvaTro.Data.Models.Day;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IMaterialOfflineService : IBaseSyncOfflineService
    {
        Task<MaterialHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);
        Task<MaterialHeader> GetHeaderAsync(int id, Section section);

        Task StoreHeaderAsync(MaterialHeader materialHeader);
        Task StoreHeaderEntriesAsync(MaterialHeader materialHeader, bool updateEntriesLastSyncDateTime = false);
        Task StoreEntryAsync(MaterialEntry entry, DateTime? syncDateTime = null);

        Task DeleteEntryAsync(MaterialEntry entry);

        Task SyncDeleteEntryAsync(MaterialEntry entry);

        Task DeleteDayDataAsync(DateTime date, Section section);

        Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit, bool allRecords);

        Task<MaterialEntry> GetEntryAsync(int id);

        Task<MaterialEntry> GetEntryAsync(MaterialEntry entry);

        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);

        Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);
        Task<List<Section>> GetLocalChangedSections();
        Task<List<MaterialHeader>> GetChangedHeaders(Section section = null);
    }
}
