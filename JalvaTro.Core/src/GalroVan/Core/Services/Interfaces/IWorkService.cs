/*
 * Declares the work-log operations for one section and date. It covers reading the day's header,
 * reading, creating, updating and deleting its entries, saving the header description, and syncing
 * locally changed entries. Most reads and writes take a RequiredDataSource that defaults to
 * ServerFirst, so callers choose where the data comes from. Sync calls return RecordSyncResultInfo
 * lists.
 */
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Work;
using JalvaTro.Data.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Extends IMyDataService, so every implementation also fulfils that contract.
    /// </summary>
    public interface IWorkService: IMyDataService
    {
        Task<WorkHeader> GetWorkHeaderAsync(Section section, DateTime date,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task DeleteEntryAsync(Section section, DateTime date, WorkEntry entry,
           RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<WorkEntry> CreateEntryAsync(Section section, DateTime date, WorkEntry entry,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst,
            bool requireClientTimeForOffline = false);
        Task<WorkEntry> UpdateEntryAsync(Section section, DateTime date, WorkEntry entry,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal=false);

        Task SaveHeaderDescriptionAsync(Section section, DateTime date, string description);

        Task<List<string>> GetWorkEntryUnitsAsync(Section section, string crews, bool allRecords = false);

        Task<WorkEntryLookupsModel> GetLookupsAsync(Section section);
        Task<WorkEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true);
        /// <summary>
        /// date and entryId are nullable, so the caller sets how far the sync reaches.
        /// callBackMessageAction, when given, receives a DailyLogSyncServiceAction paired with a
        /// SyncServiceActionTextValueObject.
        /// </summary>
        Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null,
            Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null);

        Task<WorkEntry> GetEntryAsync(WorkEntry entry, Section section, DateTime date,
           RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        Task DeleteLocalDayDataAsync(Section section, DateTime date, bool withAttachments = true);
        Task<List<Section>> GetLocalChangedSections();
    }
}
