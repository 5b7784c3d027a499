/*
 * Moves plant entries and plant headers for a section and date between a remote API, a local
 * offline store and a diary API. Each read or write picks its source from a RequiredDataSource
 * mode and the current connection, and server results are usually written back so the offline
 * store follows the server. Offline edits are tracked through each record's EditState and negative
 * local ids, and the sync methods replay them later. Before replaying, they check each day's lock
 * and working status through the diary API, and they report outcomes as RecordSyncResultInfo items
 * rather than throwing. Lookup, history and crew queries go to the server when online and to the
 * offline store or empty defaults when not.
 */
using JalvaTro.Core.ApiService;
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaTro.Data;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services.SyncServiceImplementations;
using GalroVan.Data.Classes;
using JalvaTro.Data.Models.Day.Plant;
using JalvaTro.Data.Models.Sync;
using GalroVan.Core.Services.SyncServiceImplementations;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Holds no data of its own beyond its collaborators, so every result comes from the server
    /// API, the offline store or the diary API. The IsConnected check is repeated inside each call
    /// rather than cached.
    /// </summary>
    public class PlantService : IPlantService, IMyDataService
    {
        /// <summary>
        /// Remote source for plant headers and entries; in the server paths its writes are followed
        /// by GetEntryAsync calls to re-read the server's copy.
        /// </summary>
        private readonly IPlantApiService serverApiService;
        /// <summary>
        /// Local store that mirrors server data and keeps offline edits, marked by EditState, until
        /// a sync pushes them.
        /// </summary>
        private readonly IPlantOfflineService offlineService;
        /// <summary>
        /// Used only by the sync loops, to read one diary day and its lock flags for the date being
        /// synced.
        /// </summary>
        private IDiaryApiService diaryApiService;

        private ConnectivityService ConnectivityService;

        public PlantService(IPlantApiService plantApiService, IPlantOfflineService plantOfflineService, ConnectivityService connectivityService, IDiaryApiService diaryApiService)
        {
            this.serverApiService = plantApiService;
            this.offlineService = plantOfflineService;
            this.diaryApiService = diaryApiService;
            this.ConnectivityService = connectivityService;
        }

        #region IPlantService Members

        /// <summary>
        /// Server mode needs a connection and caches both the header and its entries locally. Local
        /// mode reads only the store. LocalFirst falls back to the server after any local
        /// exception, without checking the connection and without caching the result. ServerFirst,
        /// the default, behaves like Server when online and like Local when not.
        /// </summary>
        public async Task<PlantHeader> GetHeaderAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            var header = default(PlantHeader);
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected())
                            throw new NotConnectedException();

                        header = await serverApiService.GetPlantsAsync(section, date);
                        // The header and its entries are stored by two separate calls, so a later
                        // Local read of the same section and date finds both.
                        await offlineService.StoreHeaderAsync(header);
                        await offlineService.StoreHeaderEntriesAsync(header);
                    }
                    break;
                case RequiredDataSource.Local:
                    header = await offlineService.GetHeaderAsync(section, date);
                    break;
                case RequiredDataSource.LocalFirst:
                    try
                    {
                        header = await offlineService.GetHeaderAsync(section, date);
                    }
                    catch (Exception)
                    {
                        // This fallback does not write the server copy back to the offline store,
                        // unlike the Server and ServerFirst branches.
                        header = await serverApiService.GetPlantsAsync(section, date);
                    }
                    break;
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected())
                        {
                            header = await serverApiService.GetPlantsAsync(section, date);
                            await offlineService.StoreHeaderAsync(header);
                            await offlineService.StoreHeaderEntriesAsync(header);
                        }
                        else
                        {
                            header = await offlineService.GetHeaderAsync(section, date);
                        }
                    }
                    break;
            }
            return header;
        }

        /// <summary>
        /// Follows the same four modes as GetHeaderAsync. Here, though, no branch writes a server
        /// result into the offline store; the entry is only returned.
        /// </summary>
        public async Task<PlantEntry> GetEntryAsync(PlantEntry entry, Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            var plantEntry = default(PlantEntry);
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected())
                            throw new NotConnectedException();

                        // The passed entry is sent along with section and date, so the server call
                        // presumably identifies the record from it; the local lookup below takes
                        // only the entry.
                        plantEntry = await serverApiService.GetEntryAsync(entry, section, date);
                    }
                    break;
                case RequiredDataSource.Local:
                    {
                        plantEntry = await offlineService.GetEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.LocalFirst:
                    {
                        try
                        {
                            plantEntry = await offlineService.GetEntryAsync(entry);
                        }
                        catch (Exception)
                        {
                            plantEntry = await serverApiService.GetEntryAsync(entry, section, date);
                        }
                    }
                    break;
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected())
                        {
                            plantEntry = await serverApiService.GetEntryAsync(entry, section, date);
                        }
                        else
                        {
                            plantEntry = await offlineService.GetEntryAsync(entry);
                        }   
                    }
                    break;
            }
            return plantEntry;
        }

        /// <summary>
        /// Marks the entry New up front, so any branch that stores it locally leaves a record the
        /// sync loop will later create on the server. Branches that reach the server post it, take
        /// the new id, re-read the server copy and store that copy locally as Unchanged.
        /// </summary>
        public async Task<PlantEntry> CreateEntryAsync(Section section, DateTime date, PlantEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {

            var plantEntry = entry;
            // The passed object is changed in place, because plantEntry and entry are the same
            // reference until it is replaced by the server copy.
            plantEntry.EditState = EditState.New;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected())
                            throw new NotConnectedException();

                        int newId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                        plantEntry.EditState = EditState.Unchanged;

                        // A negative id marks a record that exists only locally. Its offline copy
                        // is removed before the server id is assigned, so the old negative-keyed
                        // row does not remain next to the new one. For example, local id -3 with
                        // server reply 120 leaves one stored row, keyed 120.
                        if (plantEntry.Id < 0)
                        {
                            await offlineService.DeleteEntryAsync(plantEntry); // delete offline entry with local id (negative)
                        }

                        plantEntry.Id = newId;
                        // Re-reading after the post brings in fields the server fills in, such as
                        // UpdatedAt, which the next lines need.
                        plantEntry = await serverApiService.GetEntryAsync(plantEntry, section, date);

                        // Sets the timestamp that SyncLocalEntry compares with the server's
                        // UpdatedAt to detect changes made on the server since this copy was
                        // taken.
                        plantEntry.LastLocalSyncDateTime = plantEntry.UpdatedAt;

                        await offlineService.StoreEntryAsync(plantEntry);
                    }
                    break;
                case RequiredDataSource.Local:
                    {
                        await offlineService.StoreEntryAsync(plantEntry);
                    }
                    break;
                case RequiredDataSource.LocalFirst:
                    {
                        try
                        {
                            // The server is contacted only if the local store throws; a successful
                            // local write leaves the entry New for a later sync.
                            await offlineService.StoreEntryAsync(plantEntry);
                        }
                        catch (Exception)
                        {
                            int newId = await serverApiService.PostCreateEntryAsync(section, date, plantEntry);
                            plantEntry.EditState = EditState.Unchanged;

                            if (plantEntry.Id < 0)
                                await offlineService.DeleteEntryAsync(plantEntry); // delete offline entry with local id (negative)

                            plantEntry.Id = newId;
                            plantEntry = await serverApiService.GetEntryAsync(plantEntry, section, date);
                            // Unlike the Server branch, this passes the server's UpdatedAt as a
                            // separate argument to StoreEntryAsync instead of setting
                            // LastLocalSyncDateTime on the entry.
                            await offlineService.StoreEntryAsync(plantEntry, plantEntry.UpdatedAt);
                        }
                    }
                    break;
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected())
                        {
                            int newId = await serverApiService.PostCreateEntryAsync(section, date, plantEntry);
                            plantEntry.EditState = EditState.Unchanged;

                            if (plantEntry.Id < 0)
                                await offlineService.DeleteEntryAsync(plantEntry); // delete offline entry with local id (negative)

                            plantEntry.Id = newId;
                            plantEntry = await serverApiService.GetEntryAsync(plantEntry, section, date);

                            await offlineService.StoreEntryAsync(plantEntry, plantEntry.UpdatedAt);
                        }
                        else
                        {
                            // entry and plantEntry still refer to the same object here, so the
                            // stored record carries EditState.New.
                            await offlineService.StoreEntryAsync(entry);
                        }
                    }
                    break;
            }
            return plantEntry;
        }
                
        /// <summary>
        /// disableServerChangesToLocal applies only to the branches that reach the server. When
        /// true, the refreshed server copy is returned but not written to the offline store.
        /// </summary>
        public async Task<PlantEntry> UpdateEntryAsync(Section section, DateTime date, PlantEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false)
        {
            var plantEntry = entry;
            // An entry still marked New stays New, so a sync routes it to CreateEntryAsync instead
            // of trying to update a record the server has never seen.
            if (plantEntry.EditState != EditState.New)
            {
                plantEntry.EditState = EditState.Changed; // we must to set edit state as "Modified" because, for example, only quantity was changed
            }

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected())
                            throw new NotConnectedException();

                        await serverApiService.PutUpdateEntryAsync(section, date, plantEntry);
                        // The server copy replaces the caller's object, so any local fields the
                        // server does not echo back are lost from the returned entry.
                        plantEntry = await serverApiService.GetEntryAsync(plantEntry, section, date);
                        plantEntry.EditState = EditState.Unchanged;

                        if (!disableServerChangesToLocal)
                        {
                            await offlineService.StoreEntryAsync(plantEntry, plantEntry.UpdatedAt);
                        }
                    }
                    break;
                case RequiredDataSource.Local:
                    {
                        await offlineService.StoreEntryAsync(plantEntry);
                    }
                    break;
                // LocalFirst never contacts the server for updates; the Changed state is kept
                // locally until a sync pushes it.
                case RequiredDataSource.LocalFirst:
                    {
                        await offlineService.StoreEntryAsync(plantEntry);
                    }
                    break;
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected())
                        {
                            await serverApiService.PutUpdateEntryAsync(section, date, plantEntry);
                            plantEntry = await serverApiService.GetEntryAsync(plantEntry, section, date);
                            plantEntry.EditState = EditState.Unchanged;

                            if (!disableServerChangesToLocal)
                            {
                                await offlineService.StoreEntryAsync(plantEntry, plantEntry.UpdatedAt);
                            }
                        }
                        else
                        {
                            await offlineService.StoreEntryAsync(plantEntry);
                        }
                    }
                    break;
            }
            return plantEntry;
        }

        /// <summary>
        /// The Server and connected ServerFirst paths delete on the server first and then remove
        /// the local copy. The offline paths go through SyncDeleteEntryAsync instead of
        /// DeleteEntryAsync, unlike the Local mode, which removes the local record directly.
        /// </summary>
        public async Task DeleteEntryAsync(Section section, DateTime date, PlantEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected())
                            throw new NotConnectedException();

                        await serverApiService.DeleteEntryAsync(section, date, entry);
                        await offlineService.DeleteEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.Local:
                    {
                        await offlineService.DeleteEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.LocalFirst:
                    {
                        try
                        {
                            await offlineService.SyncDeleteEntryAsync(entry);
                        }
                        catch (Exception)
                        {
                            // Reached only when the offline SyncDeleteEntryAsync throws; the
                            // server delete runs here without a connection check.
                            await serverApiService.DeleteEntryAsync(section, date, entry);
                            await offlineService.DeleteEntryAsync(entry);
                        }
                    }
                    break;
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected())
                        {
                            await serverApiService.DeleteEntryAsync(section, date, entry);
                            await offlineService.DeleteEntryAsync(entry);
                        }
                        else
                        {
                            await offlineService.SyncDeleteEntryAsync(entry);
                        }
                    }
                    break;
            }
        } 
        #endregion

        /// <summary>
        /// When online only the description is posted and no local state is changed. When offline
        /// the header is marked Changed and stored, so GetChangedHeaders returns it for a later
        /// SyncLocalHeaderIfConnected run.
        /// </summary>
        public async Task SaveHeaderDescriptionAsync(PlantHeader header)
        {
            if (ConnectivityService.IsConnected())
            {
                await serverApiService.PostHeaderDescriptionAsync(header.Section, header.Date, header.Description);
            }
            else
            {
                header.EditState = EditState.Changed;
                await offlineService.StoreHeaderAsync(header);
            }
        }

        /// <summary>
        /// Pushes one offline entry to the server according to its EditState. A missing local entry
        /// gives null, and an Unchanged entry is returned as it is. New goes to CreateEntryAsync
        /// and Changed goes to UpdateEntryAsync. Deleted is removed on the server and the fetched
        /// server copy is returned. Connection and timeout failures inside are rethrown as their
        /// Sync exception forms.
        /// </summary>
        public async Task<PlantEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedSyncException();
            }
            try
            {
                PlantEntry entry;
                try
                {
                    entry = await offlineService.GetEntryAsync(entryId); // target - local entry
                }
                catch (NotFoundOfflineException)
                {
                    // A missing local record is not an error; it falls through to the final return
                    // and yields null.
                    entry = null;
                }

                if (entry != null && entry.EditState != EditState.Unchanged)
                {
                    // Raises the plain NotConnectedException so the outer catch turns it into
                    // NotConnectedSyncException, the same type thrown by the first check.
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }

                    if (entry.EditState == EditState.New)
                    {
                        // New entries are created outright, with no conflict check, because the
                        // server has no earlier version to compare against.
                        var updatedEntry = await CreateEntryAsync(section, date, entry, RequiredDataSource.Server);
                        return updatedEntry;
                    }

                    try
                    {
                        // server entry
                        var serverEntry = await GetEntryAsync(entry, section, date, RequiredDataSource.Server);
                        // The server's copy counts as changed only if its UpdatedAt is more than
                        // one second past the last local sync. For example, a local sync at
                        // 10:00:00 passes when the server shows 10:00:00.8 (10:00:01 is not
                        // earlier) and throws when it shows 10:00:02. An entry that was never
                        // synced skips the check.
                        if (entry.LastLocalSyncDateTime != null && entry.LastLocalSyncDateTime.Value.AddSeconds(1) < serverEntry.UpdatedAt)
                        {
                            throw new ServerDataChangedSyncException();
                        }

                        if (entry.EditState == EditState.New || entry.EditState == EditState.Changed)
                        {
                            try
                            {
                                if (entry.Header == null)
                                {
                                    // UpdateEntryAsync and DeleteEntryAsync may read entry.Header,
                                    // so a header holding only the date is supplied when the local
                                    // record has none.
                                    entry.Header = new PlantHeader { Date = date };
                                }
                                var updatedEntry = await UpdateEntryAsync(section, date, entry, RequiredDataSource.Server);
                                return updatedEntry;
                            }
                            catch (InternalServerErrorException)
                            {
                                // Server-side failures during the push are rethrown as
                                // sync-specific exception types so callers can tell them apart
                                // from read failures.
                                throw new DeltaSyncLocalChangesExceptionServerError();
                            }
                            catch (InvalidRequestException)
                            {
                                throw new DeltaSyncLocalChangesExceptionInvalidRequest();
                            }
                        }

                        if (entry.EditState == EditState.Deleted)
                        {
                            if (entry.Header == null)
                            {
                                entry.Header = new PlantHeader { Date = date };
                            }
                            await DeleteEntryAsync(section, date, entry, RequiredDataSource.Server);

                            entry = null;
                        }

                        // For a Deleted entry this still returns the server copy fetched before
                        // the delete, not null.
                        return serverEntry;
                    }
                    catch (GalroVan.Core.Services.SyncServiceImplementations.ServerDataChangedSyncException)
                    {
                        throw;
                    }
                    catch (JalvaTro.Core.ApiService.NotFoundException)
                    {
                        if (entry.EditState != EditState.Deleted)
                        {
                            if (deleteFromServerWarning)
                            {
                                throw new ServerDataNotFoundSyncException();
                            }
                        }

                        await offlineService.DeleteEntryAsync(entry);
                        entry = null;
                    }
                }
                return entry;
            }
            catch (NotConnectedException)
            {
                throw new NotConnectedSyncException();
            }
            catch (NotResponseException)
            {
                throw new NotResponseSyncException();
            }
        }

        /// <summary>
        /// Thin passthroughs to the offline store; a null section is forwarded unchanged to the
        /// offline query.
        /// </summary>
        public async Task<List<PlantHeader>> GetLocalChangedHeaders(Section section = null)
        {
            return await offlineService.GetChangedHeaders(section);
        }

        public async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await offlineService.GetChangedEntriesIds(section, date);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            return await offlineService.GetLocalChangedSections();
        }

        /// <summary>
        /// Syncs the changed offline entries, or just entryId when given, and returns one result
        /// per entry processed. Only failures and lock states set ErrorType; a successful push
        /// leaves it unset. When offline it returns an empty list without touching anything.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var res = new List<RecordSyncResultInfo>();
            // Caches the diary day across iterations, so consecutive entries with the same date
            // trigger only one diary API call.
            Day serverDay = null;


            if (ConnectivityService.IsConnected())
            {
                List<int> entriesIds;
                if (!entryId.HasValue)
                {
                    entriesIds = await offlineService.GetChangedEntriesIds(section, date);
                }
                else
                {
                    entriesIds = new List<int> { entryId.Value };
                }
                Int32 count = 0;
                // Descending id order handles server-known (positive) ids before locally created
                // (negative) ones, and among negatives goes -1, -2 and so on.
                foreach (var id in entriesIds.OrderByDescending(o => o))
                {
                    RecordSyncResultInfo syncEntryResult = new RecordSyncResultInfo()
                    {
                        Id = id,
                        Section = section
                    };
                    PlantEntry localEntry = null; // target - local entry
                    Int32 needToDelete = 0;
                    try
                    {
                        localEntry = await offlineService.GetEntryAsync(id);

                        if (callBackMessageAction != null)
                        {
                            // Progress is an integer percent of entries already handled. With 8
                            // entries the fourth callback reports 100*3/8 = 37, and the last
                            // reports 87, never 100.
                            callBackMessageAction(DailyLogSyncServiceAction.SyncLocalEntryChages, new SyncServiceActionTextValueObject { Value = (100 * count) / entriesIds.Count, Text = localEntry.Name });
                        }

                        syncEntryResult.LocalEditState = localEntry.EditState;

                        if (date.HasValue)
                        {
                            syncEntryResult.Date = date.Value;
                        }
                        else
                        {
                            // Without a date argument, each entry's date comes from its local
                            // header, looked up by PlantHeaderId and attached to the entry for the
                            // later server calls.
                            var localHeader = await offlineService.GetHeaderAsync(localEntry.PlantHeaderId, section);
                            localEntry.Header = localHeader;
                            syncEntryResult.Date = localHeader.Date;
                        }

                        if (serverDay == null || serverDay.Date != syncEntryResult.Date)
                        {
                            var serverDays = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id, syncEntryResult.Date, syncEntryResult.Date);
                            serverDay = serverDays.FirstOrDefault();
                        }

                        // On a locked day with no temporary lock flag, a locally deleted entry
                        // cannot be pushed, so it is just removed locally. The continue skips
                        // res.Add and count++, so it appears in neither the results nor the
                        // progress.
                        if (serverDay.IsLocked && localEntry.EditState == EditState.Deleted && (serverDay.LockInfo.Lock & Lock.TemporaryLock) <= 0)
                        {
                            // we need to delete 'abandoned' record
                            await DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                            continue;
                        }

                        // Checks run in a fixed order, so only the first match is reported. A day
                        // flagged both TemporaryLock and UserLock yields DayTemporaryLock, and a
                        // non-working day outranks every lock.
                        if (serverDay.NonWorkingDay)
                        {
                            syncEntryResult.ErrorType = SyncErrorType.DayNonWorking;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.PernamentLock) > 0)
                        {
                            syncEntryResult.ErrorType = SyncErrorType.DayPermanentLock;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.TemporaryLock) > 0)
                        {
                            syncEntryResult.ErrorType = SyncErrorType.DayTemporaryLock;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.UserLock) > 0)
                        {
                            syncEntryResult.ErrorType = SyncErrorType.DayUserLock;
                        }
                        else
                        {
                            try
                            {
                                // The returned entry is discarded; this loop records only whether
                                // the push failed.
                                var entry = await SyncLocalEntry(localEntry.Id, section, syncEntryResult.Date);
                            }
                            catch (ServerDataNotFoundSyncException)
                            {
                                syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                            }
                        }
                    }
                    catch (ServerDataChangedSyncException)
                    {
                        syncEntryResult.ErrorType = SyncErrorType.ServerEntryChanged;
                    }
                    catch (ServerDataNotFoundSyncException)
                    {
                        syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                    }
                    catch (NotFoundException)
                    {
                        // A NotFoundException outside SyncLocalEntry, for example from the offline
                        // or diary lookups, marks the local record for removal after the catch
                        // chain.
                        needToDelete = 1;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is reported as Other and its message is sent to the
                        // callback, if any, while the loop moves on to the next id.
                        syncEntryResult.ErrorType = SyncErrorType.Other;
                        if (callBackMessageAction != null)
                        {
                            callBackMessageAction(DailyLogSyncServiceAction.SyncLocalEntryChagesException, new SyncServiceActionTextValueObject { Text = ex.Message });
                        }
                    }
                    if (needToDelete == 1)
                    {
                        if (localEntry != null)
                        {
                            // localEntry stays null if the failure came from the first offline
                            // read, so nothing is deleted in that case.
                            await DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                        }
                    }
                    res.Add(syncEntryResult);
                    count++;
                    localEntry = null;
                }
                return res;
            }
            else
            {
                return res;
            }
        }

        public async Task DeleteLocalDayDataAsync(Section section, DateTime date)
        {
            await offlineService.DeleteDayDataAsync(date, section);
        }

        /// <summary>
        /// Pushes changed header descriptions, either all changed headers of the section or only
        /// the header for the given date. It applies the same day lock and working-day checks as
        /// the entry sync, then merges local and server descriptions. Returns one result per
        /// header, or an empty list when offline.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            List<RecordSyncResultInfo> res = new List<RecordSyncResultInfo>();
            Day serverDay = null;

            if (ConnectivityService.IsConnected())
            {
                var changedHeaders = new List<PlantHeader>();

                
                if (!date.HasValue)
                {
                    changedHeaders.AddRange(await offlineService.GetChangedHeaders(section));
                }
                else
                {
                    // With a date the single stored header is synced whether or not its EditState
                    // shows a change.
                    changedHeaders.Add(await offlineService.GetHeaderAsync(section, date.Value, false));
                }

                Int32 count = 0;
                foreach (var header in changedHeaders)
                {
                    var syncResult = new RecordSyncResultInfo
                    {
                        Id = header.Id,
                        Section = section,
                        SyncRecordType = SyncRecordType.Header
                    };

                    if (callBackMessageAction != null)
                    {
                        // Same integer progress as the entry loop; the text shown is the header's
                        // date rather than an entry name.
                        callBackMessageAction(DailyLogSyncServiceAction.SyncLocalHeaderChages, new SyncServiceActionTextValueObject { Value = (100 * count) / changedHeaders.Count, Text = header.Date.ToString() });
                    }

                    try
                    {
                        try
                        {
                            syncResult.LocalEditState = header.EditState;
                            syncResult.Date = header.Date;

                            if (serverDay == null || serverDay.Date != syncResult.Date)
                            {
                                var serverDays = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id, syncResult.Date, syncResult.Date);
                                serverDay = serverDays.FirstOrDefault();
                            }

                            if (serverDay.NonWorkingDay)
                            {
                                syncResult.ErrorType = SyncErrorType.DayNonWorking;
                            }
                            else if ((serverDay.LockInfo.Lock & Lock.PernamentLock) > 0)
                            {
                                syncResult.ErrorType = SyncErrorType.DayPermanentLock;
                            }
                            else if ((serverDay.LockInfo.Lock & Lock.TemporaryLock) > 0)
                            {
                                syncResult.ErrorType = SyncErrorType.DayTemporaryLock;
                            }
                            else if ((serverDay.LockInfo.Lock & Lock.UserLock) > 0)
                            {
                                syncResult.ErrorType = SyncErrorType.DayUserLock;
                            }
                            else
                            {
                                try
                                {
                                    var serverHeader = default(PlantHeader);
                                    try
                                    {
                                        serverHeader = await serverApiService.GetPlantsAsync(header.Section, header.Date);
                                        if (!String.Equals(header.Description, serverHeader.Description))
                                        {
                                            // Merge rule: if the server description is empty, or
                                            // the local one extends it, the local text wins.
                                            // Otherwise both are joined with a newline. For
                                            // example, server "Rain" and local "Rain, wind" give
                                            // "Rain, wind", while server "Sunny" and local "Rain"
                                            // give "Sunny\nRain".
                                            if (String.IsNullOrEmpty(serverHeader.Description) || (header.Description.Length > serverHeader.Description.Length && header.Description.Substring(0, serverHeader.Description.Length) == serverHeader.Description))
                                            {
                                                serverHeader.Description = header.Description;
                                            }
                                            else
                                            {
                                                // otherwise, we just adding our
                                                serverHeader.Description = String.Format("{0}\n{1}", serverHeader.Description, header.Description);
                                            }
                                        }

                                    }
                                    catch (NotFoundException)
                                    {
                                        // With no header on the server, the local header is posted
                                        // as it is.
                                        serverHeader = header;
                                    }

                                    // Only the description is sent. The following Server-mode read
                                    // replaces the local header and its entries with the server's
                                    // current copy.
                                    await SaveHeaderDescriptionAsync(serverHeader);
                                    await GetHeaderAsync(serverHeader.Section, serverHeader.Date, RequiredDataSource.Server);

                                }
                                catch (ServerDataNotFoundSyncException)
                                {
                                    syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                                }
                            }
                        }
                        catch (ServerDataChangedSyncException)
                        {
                            syncResult.ErrorType = SyncErrorType.ServerEntryChanged;
                        }
                        catch (ServerDataNotFoundSyncException)
                        {
                            syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;

                        }
                        catch (Exception)
                        {
                            // Every failure not matched above is recorded as Other, and the header
                            // is still added to the results.
                            syncResult.ErrorType = SyncErrorType.Other;
                        }

                        res.Add(syncResult);
                        count++;
                    }
                    catch (NotFoundException)
                    {
                        await SaveHeaderDescriptionAsync(header);
                    }
                }

                return res;
            }
            else
            {
                return res;
            }
        }

        /// <summary>
        /// Reads only the offline store. A missing header, or a NotFoundException, counts as
        /// unchanged, and any other exception is reported to App Center Crashes and also returns
        /// false.
        /// </summary>
        public async Task<bool> IsLocalHeaderChanged(Section section, DateTime date)
        {
            bool res = false;
            try
            {
                var localHeader = await GetHeaderAsync(section: section, date: date, requiredServerData: RequiredDataSource.Local);
                if (localHeader != null)
                {
                    res = localHeader.EditState != EditState.Unchanged;
                }
            }
            catch (NotFoundException)
            {
                // no changes
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return res;
        }

        public async Task<List<PlantEntryHistoryModel>> GetEntriesHistoryAsync(Section section)
        {
            // Entry history is served only from the server here. When offline the call throws
            // NotImplementedException, with the method signature as its message.
            if (!ConnectivityService.IsConnected() )
            {
                throw new NotImplementedException("Task<List<PlantEntryHistoryModel>> GetEntriesHistoryAsync");
            }

            return await serverApiService.GetEntryHistoryAsync(section);
        }

        public async Task<PlantEntryLookupsModel> GetLookupsAsync(Section section)
        {
            if (!ConnectivityService.IsConnected())
            {
                // Offline callers receive empty crew, history and partner lists instead of an
                // exception.
                return new PlantEntryLookupsModel { Crews = new List<string>(), History = new List<PlantEntryHistoryModel>(), Partners = new List<string>() };
            }

            return await serverApiService.GetLookupsAsync(section);
        }

        /// <summary>
        /// When offline, history for the given name is read from the offline store; when online, it
        /// comes from the server's cached history query.
        /// </summary>
        public async Task<List<PlantEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name)
        {
            if (!ConnectivityService.IsConnected())
            {
                return await offlineService.GetEntryHistoryAsync(section, name);
            }

            return await serverApiService.GetEntryHistoryCacheAsync(section, name);
        }

        /// <summary>
        /// allRecords is forwarded unchanged to whichever source answers.
        /// </summary>
        public async Task<List<string>> GetPlantEntryCrewsAsync(Section section, string crew, bool allRecords = false)
        {
            if (!ConnectivityService.IsConnected())
            {
                return await offlineService.GetPlantEntryCrewAsync(section, crew, allRecords);
            }

            return await serverApiService.GetPlantEntryCrewsAsync(section, crew, allRecords);
        }
    }
}
