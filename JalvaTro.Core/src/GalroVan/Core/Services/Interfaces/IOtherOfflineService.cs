/*
 * Contract for the offline store of "other" headers and entries. It covers header lookups by
 * section and day or by id, storing headers and entries, and sync-aware deletion. Entry and day
 * deletes take a withAttachments flag, and the day delete also accepts an entry list. Change
 * queries return entry ids and sections, and the interface extends IBaseSyncOfflineService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IOtherOfflineService : IBaseSyncOfflineService
    {
        Task<OtherHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);
        Task<OtherHeader> GetHeaderAsync(int id);

        Task StoreHeaderAsync(OtherHeader otherHeader);
        Task StoreHeaderEntriesAsync(OtherHeader otherHeader, bool updateEntriesLastSyncDateTime = false);

        Task StoreEntryAsync(OtherEntry entry, DateTime? syncDateTime = null);

        Task DeleteEntryAsync(OtherEntry entry, bool withAttachments = true);

        Task SyncDeleteEntryAsync(OtherEntry entry);

        Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments = true, List<OtherEntry> entries = null);


        Task<OtherEntry> GetEntryAsync(int id);

        Task<OtherEntry> GetEntryAsync(OtherEntry entry);

        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);
        Task<List<Section>> GetLocalChangedSections();
    }
}
