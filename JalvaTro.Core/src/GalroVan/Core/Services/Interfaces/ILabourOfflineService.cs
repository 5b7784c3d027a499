/*
 * Contract for the offline labour store. It covers header lookups by section and day or by id, and
 * storing headers and entries with control over the stored sync time. It also covers plain and
 * sync-aware entry deletion, whole-day deletion, and profession and entry history lookups. The
 * remaining members are queries for changed entry ids, sections and headers, and moving a header
 * to a new id. It extends IBaseSyncOfflineService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ILabourOfflineService  : IBaseSyncOfflineService
    {
        Task<LabourHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);
        Task<LabourHeader> GetHeaderAsync(int id, Section section);

        Task StoreHeaderAsync(LabourHeader labourHeader);

        Task StoreHeaderEntriesAsync(LabourHeader labourHeader, bool updateEntriesLastSyncDateTime = false);

        Task StoreEntryAsync(LabourEntry entry, DateTime? syncDateTime = null);

        Task DeleteEntryAsync(LabourEntry entry);

        Task SyncDeleteEntryAsync(LabourEntry entry);

        Task DeleteDayDataAsync(DateTime date, Section section);

        Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords);

        Task<LabourEntry> GetEntryAsync(int id);

        Task<LabourEntry> GetEntryAsync(LabourEntry entry);

        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);
        Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);

        Task<List<Section>> GetLocalChangedSections();

        Task<List<LabourHeader>> GetChangedHeaders(Section section = null);

        Task UpdateHeaderId(LabourHeader header, int oldId);
    }
}
