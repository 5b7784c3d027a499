/*
 * Declares the material contract that callers use, extending IMyDataService. Header reads and
 * entry create, read, update and delete take a RequiredDataSource that defaults to ServerFirst.
 * Local members delete day data, check for a changed header and list changed sections, entry ids
 * and headers. Sync members push local headers or entries and return RecordSyncResultInfo lists,
 * with an optional progress callback.
 */
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Material;
using JalvaTro.Data.Models.Sync;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IMaterialService : IMyDataService
    {
        Task<MaterialHeader> GetHeaderAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Unlike the labour delete, this delete takes no disableServerChangesToLocal flag; only
        /// update accepts it here.
        /// </summary>
        Task DeleteEntryAsync(Section section, DateTime date, MaterialEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<MaterialEntry> CreateEntryAsync(Section section, DateTime date, MaterialEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<MaterialEntry> UpdateEntryAsync(Section section, DateTime date, MaterialEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false);

        Task SaveHeaderDescriptionAsync(MaterialHeader header);

        Task<List<string>> GetMaterialEntryOwnersAsync(Section section, string owner);

        /// <summary>
        /// Takes no allRecords flag, while the offline and server unit lookups do.
        /// </summary>
        Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit);

        Task<List<MaterialEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name);
        Task<MaterialEntryLookupsModel> GetLookupsAsync(Section section);
        Task<MaterialEntry> GetEntryAsync(MaterialEntry entry, Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        Task DeleteLocalDayDataAsync(Section section, DateTime date);
        Task<bool> IsLocalHeaderChanged(Section section, DateTime date);
        Task<List<Section>> GetLocalChangedSections();
        /// <summary>
        /// date is nullable and callBackMessageAction defaults to null.
        /// </summary>
        Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);
        /// <summary>
        /// Syncs one entry by id for a Section and date and returns the MaterialEntry;
        /// deleteFromServerWarning defaults to true.
        /// </summary>
        Task<MaterialEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true);
        /// <summary>
        /// entryId and callBackMessageAction both default to null, and date is nullable.
        /// </summary>
        Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);
        Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null);
        Task<List<MaterialHeader>> GetLocalChangedHeaders(Section section = null);
    }
}
