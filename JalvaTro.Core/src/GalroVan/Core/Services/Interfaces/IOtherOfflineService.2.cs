/*
 * Declares local storage for Other data, extending IBaseSyncOfflineService. Headers are read by
 * Section and date or by id, and entries by id or from an existing entry. It stores and deletes
 * them and lists changed entry ids and sections.
 */
using JalvaTro.Data;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IOtherOfflineService : IBaseSyncOfflineService
    {
        Task<OtherHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true);

        Task StoreHeaderAsync(OtherHeader otherHeader);

        /// <summary>
        /// withAttachments defaults to true when omitted.
        /// </summary>
        Task DeleteEntryAsync(OtherEntry entry, bool withAttachments = true);

        Task StoreEntryAsync(OtherEntry entry, DateTime? syncDateTime = default(DateTime?));

        /// <summary>
        /// entries defaults to null and withAttachments defaults to true.
        /// </summary>
        Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments = true, List<OtherEntry> entries = null);
        Task<OtherHeader> GetHeaderAsync(int id);
        Task<OtherEntry> GetEntryAsync(int id);
        Task StoreHeaderEntriesAsync(OtherHeader otherHeader, bool updateEntriesLastSyncDateTime = false);
        Task<OtherEntry> GetEntryAsync(OtherEntry entry);
        Task SyncDeleteEntryAsync(OtherEntry entry);
        Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null);
        Task<List<Section>> GetLocalChangedSections();
    }
}
