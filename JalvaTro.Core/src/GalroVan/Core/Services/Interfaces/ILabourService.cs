/*
 * Declares the labour contract that callers use, extending IMyDataService. Reads and entry changes
 * take a RequiredDataSource that defaults to ServerFirst, while local members delete day data,
 * check for a changed header and list changed sections, entry ids and headers. Sync members push
 * local headers or entries and return RecordSyncResultInfo lists. They can optionally report
 * progress through a callback that takes a DailyLogSyncServiceAction and a
 * SyncServiceActionTextValueObject.
 */
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;
using JalvaTro.Data.Models.Sync;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ILabourService : IMyDataService
    {
        Task<LabourHeader> GetHeaderAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Delete and update also accept disableServerChangesToLocal, false by default; create does
        /// not take it.
        /// </summary>
        Task DeleteEntryAsync(Section section, DateTime date, LabourEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false);

        Task<LabourEntry> CreateEntryAsync(Section section, DateTime date, LabourEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<LabourEntry> UpdateEntryAsync(Section section, DateTime date, LabourEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false);

        /// <summary>
        /// Takes no RequiredDataSource, unlike the entry create, update and delete members.
        /// </summary>
        Task<int> ImportConvisionAsync(Section section, DateTime date);

        Task<List<LabourEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name);
        Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords = false);
        Task<LabourEntryLookupsModel> GetLookupsAsync(Section section);
        Task<LabourEntry> GetEntryAsync(LabourEntry entry, Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        Task DeleteLocalDayDataAsync(Section section, DateTime date);
        Task SaveHeaderDescriptionAsync(LabourHeader header);
        Task<bool> IsLocalHeaderChanged(Section section, DateTime date);
        Task<List<Section>> GetLocalChangedSections();
        /// <summary>
        /// date is nullable and callBackMessageAction defaults to null, so a caller can pass null
        /// for both.
        /// </summary>
        Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);
        /// <summary>
        /// Syncs one entry by id for a Section and date and returns the LabourEntry;
        /// deleteFromServerWarning defaults to true.
        /// </summary>
        Task<LabourEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true);
        /// <summary>
        /// entryId and callBackMessageAction both default to null, and date is nullable.
        /// </summary>
        Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);
        Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null);
        Task<List<LabourHeader>> GetLocalChangedHeaders(Section section = null);
    }
}
