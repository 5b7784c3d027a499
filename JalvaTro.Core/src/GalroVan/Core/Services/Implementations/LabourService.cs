/*
 * Coordinates labour data for a section and day between a server API and an offline store. It
 * chooses where to read or write from a RequiredDataSource mode and the current connectivity.
 * Reads and writes from the server are usually copied back into the offline store so it mirrors
 * the server. Local edits carry an EditState, and the sync methods replay pending edits to the
 * server one record at a time. Before each sync, the server's diary day is checked for non-working
 * or lock flags, and any conflict or failure is turned into a per-record RecordSyncResultInfo
 * instead of being thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;
using JalvaTro.Data.Models.Sync;
using Microsoft.AppCenter.Crashes;

namespace GalroVan.Core.Services.Implementations
{
    public class LabourService : ILabourService, IMyDataService
    {
        /// <summary>
        /// Remote labour endpoints. Server results from them are often stored through
        /// offlineService right after the call.
        /// </summary>
        private readonly ILabourApiService serverApiService;
        /// <summary>
        /// Local store that holds headers and entries, their EditState and their last sync times.
        /// </summary>
        private readonly ILabourOfflineService offlineService;
        /// <summary>
        /// Used only by the two bulk sync methods, to fetch the server's diary day and read its
        /// non-working and lock flags.
        /// </summary>
        private IDiaryApiService diaryApiService;

        /// <summary>
        /// Checked before most server calls. The result of each IsConnected call decides between
        /// the server and the offline branches.
        /// </summary>
        private ConnectivityService ConnectivityService;

        /// <summary>
        /// Dependencies are stored as given. No null checks are made, so a missing service only
        /// fails when it is first used.
        /// </summary>
        public LabourService(ILabourApiService labourApiService,
                             ILabourOfflineService labourOfflineService,
                             ConnectivityService connectivityService,
                             IDiaryApiService diaryApiService)
        {
            serverApiService = labourApiService;
            offlineService = labourOfflineService;
            this.diaryApiService = diaryApiService;
            ConnectivityService = connectivityService;
        }

        /// <summary>
        /// Switches on the mode. Server throws NotConnectedException when offline, and otherwise
        /// fetches the header and saves both the header and its entries locally. Local reads only
        /// the store. LocalFirst falls back to the server on any exception from the store, without
        /// a connectivity check and without storing the result. ServerFirst acts like Server when
        /// connected and like Local otherwise. A mode outside these four returns null.
        /// </summary>
        public async Task<LabourHeader> GetHeaderAsync(Section section, System.DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            LabourHeader result = null;

            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
                        result = await serverApiService.GetLaboursAsync(section, date);
                        // The header is stored before its entries, so the entries are written
                        // after their parent header row.
                        await offlineService.StoreHeaderAsync(result);
                        await offlineService.StoreHeaderEntriesAsync(result, true);
                        break;
                    }
                case RequiredDataSource.Local:
                    {
                        result = await offlineService.GetHeaderAsync(section, date, true);
                        break;
                    }
                case RequiredDataSource.LocalFirst:
                    {
                        try {
                            result = await offlineService.GetHeaderAsync(section, date, true);
                        }
                        catch {
                            result = await serverApiService.GetLaboursAsync(section, date);
                        }
                        break;
                    }
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected()) {
                            result = await serverApiService.GetLaboursAsync(section, date);
                            await offlineService.StoreHeaderAsync(result);
                            await offlineService.StoreHeaderEntriesAsync(result, true);
                        }
                        else {
                            result = await offlineService.GetHeaderAsync(section, date, true);
                        }
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Uses the same four-way mode switch as GetHeaderAsync. Unlike the header read, no branch
        /// writes the fetched server entry back into the offline store.
        /// </summary>
        public async Task<LabourEntry> GetEntryAsync(LabourEntry entry, Section section, System.DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            LabourEntry result = null;

            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
                        result = await serverApiService.GetEntryAsync(entry, section, date);
                        break;
                    }
                case RequiredDataSource.Local:
                    {
                        result = await offlineService.GetEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.LocalFirst:
                    {
                        try {
                            // Any exception from the local lookup, not only a missing row, sends
                            // LocalFirst to the server.
                            result = await offlineService.GetEntryAsync(entry);
                        }
                        catch {
                            result = await serverApiService.GetEntryAsync(entry, section, date);
                        }
                        break;
                    }
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected()) {
                            result = await serverApiService.GetEntryAsync(entry, section, date);
                        }
                        else {
                            result = await offlineService.GetEntryAsync(entry);
                        }
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Marks the entry New before anything else, so a copy stored only locally is known to need
        /// creation on the server. The server paths post it, replace its id with the server's,
        /// re-read it and store that copy locally. The method returns the server copy in those
        /// paths and the same object otherwise.
        /// </summary>
        public async Task<LabourEntry> CreateEntryAsync(Section section, System.DateTime date, LabourEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            entry.EditState = EditState.New;

            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
                        var newId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                        entry.EditState = EditState.Unchanged;
                        // A negative id means the entry has so far existed only in the offline
                        // store. That row is deleted before the id is replaced, so the store does
                        // not keep a duplicate under the old id. For example, a local entry -3
                        // that the server creates as 57 ends with a single local row, 57.
                        if (entry.Id < 0) {
                            await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local,false);
                        }
                        entry.Id = newId;
                        // The entry is re-read so that fields set by the server, such as
                        // UpdatedAt, are present in what is stored and returned.
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        // In this branch, the sync time is set on the entry itself before storing.
                        // The other server branches pass UpdatedAt to the store as a second
                        // argument instead.
                        entry.LastLocalSyncDateTime = entry.UpdatedAt;
                        await offlineService.StoreEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.Local:
                    {
                        await offlineService.StoreEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.LocalFirst:
                    {
                        try {
                            // Under LocalFirst the server is used only if the local store throws.
                            // A successful local store leaves the entry as New with its temporary
                            // id.
                            await offlineService.StoreEntryAsync(entry);
                        }
                        catch {
                            var newId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                            entry.EditState = EditState.Unchanged;
                            if (entry.Id < 0) {
                                await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local,false);
                            }
                            entry.Id = newId;
                            entry = await serverApiService.GetEntryAsync(entry, section, date);
                            await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                        }
                        break;
                    }
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected()) {
                            var newId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                            entry.EditState = EditState.Unchanged;
                            if (entry.Id < 0) {
                                await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local,false);
                            }
                            entry.Id = newId;
                            entry = await serverApiService.GetEntryAsync(entry, section, date);
                            await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                        }
                        else {
                            await offlineService.StoreEntryAsync(entry);
                        }
                        break;
                    }
            }

            return entry;
        }

        /// <summary>
        /// An entry that is still New stays New, so a change to an entry that was never created on
        /// the server is still sent as a create by SyncLocalEntry. Any other entry becomes Changed.
        /// Setting disableServerChangesToLocal keeps the refreshed server copy out of the offline
        /// store in the server branches.
        /// </summary>
        public async Task<LabourEntry> UpdateEntryAsync(Section section, System.DateTime date, LabourEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst,bool disableServerChangesToLocal=false)
        {
            if (entry.EditState != EditState.New) {
                entry.EditState = EditState.Changed;
            }

            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
                        await serverApiService.PutUpdateEntryAsync(section, date, entry);
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        // The refreshed server copy is marked Unchanged before it is stored, so
                        // the local row no longer counts as a pending edit.
                        entry.EditState = EditState.Unchanged;
                        if (!disableServerChangesToLocal) {
                            await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                        }
                        break;
                    }
                case RequiredDataSource.Local:
                    {
                        await offlineService.StoreEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.LocalFirst:
                    {
                        // LocalFirst writes only locally here and makes no server attempt.
                        await offlineService.StoreEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected()) {
                            await serverApiService.PutUpdateEntryAsync(section, date, entry);
                            entry = await serverApiService.GetEntryAsync(entry, section, date);
                            entry.EditState = EditState.Unchanged;
                            if (!disableServerChangesToLocal) {
                                await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                            }
                        }
                        else {
                            await offlineService.StoreEntryAsync(entry);
                        }
                        break;
                    }
            }

            return entry;
        }

        /// <summary>
        /// Server and connected ServerFirst delete on the server first, then delete locally unless
        /// disableServerChangesToLocal is set. Local removes the row directly. LocalFirst and
        /// offline ServerFirst go through SyncDeleteEntryAsync on the offline store instead of a
        /// plain local delete.
        /// </summary>
        public async Task DeleteEntryAsync(Section section, System.DateTime date, LabourEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst,bool disableServerChangesToLocal=false)
        {
            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
                        await serverApiService.DeleteEntryAsync(section, date, entry);
                        if (!disableServerChangesToLocal) {
                            await offlineService.DeleteEntryAsync(entry);
                        }
                        break;
                    }
                case RequiredDataSource.Local:
                    {
                        await offlineService.DeleteEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.LocalFirst:
                    {
                        try {
                            await offlineService.SyncDeleteEntryAsync(entry);
                        }
                        catch {
                            // Reached only when the offline SyncDeleteEntryAsync throws. The
                            // server delete then runs first, and the local row is removed only if
                            // it succeeds.
                            await serverApiService.DeleteEntryAsync(section, date, entry);
                            await offlineService.DeleteEntryAsync(entry);
                        }
                        break;
                    }
                case RequiredDataSource.ServerFirst:
                    {
                        if (ConnectivityService.IsConnected()) {
                            await serverApiService.DeleteEntryAsync(section, date, entry);
                            if (!disableServerChangesToLocal) {
                                await offlineService.DeleteEntryAsync(entry);
                            }
                        }
                        else {
                            await offlineService.SyncDeleteEntryAsync(entry);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// When online, only the description is posted for the header's section and date, and the
        /// local copy is left as it is. When offline, the header is marked Changed and stored, so
        /// it carries a pending local edit.
        /// </summary>
        public async Task SaveHeaderDescriptionAsync(LabourHeader header)
        {
            if (!ConnectivityService.IsConnected()) {
                header.EditState = EditState.Changed;
                await offlineService.StoreHeaderAsync(header);
            }
            else {
                await serverApiService.PostHeaderDescriptionAsync(header.Section, header.Date, header.Description);
            }
        }

        /// <summary>
        /// Replays one stored entry's pending edit to the server and returns the resulting entry.
        /// It returns null when the entry is missing locally or was removed. It throws
        /// NotConnectedSyncException when offline, and maps API not-connected and no-response
        /// errors to their sync exception types. An entry that is Unchanged is returned untouched.
        /// </summary>
        public async Task<LabourEntry> SyncLocalEntry(int entryId,Section section, System.DateTime date , bool deleteFromServerWarning = true)
        {
            if (!ConnectivityService.IsConnected()) { throw new NotConnectedSyncException(); }
            try {
                LabourEntry localEntry = null;
                try {
                    localEntry = await offlineService.GetEntryAsync(entryId);
                }
                catch (NotFoundOfflineException ex) {
                    // An entry absent from the offline store is not an error here. It skips the
                    // switch and makes the method return null.
                    localEntry = null;
                }
                if ((localEntry != null) && (localEntry.EditState != EditState.Unchanged)) {
                    if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
                    switch (localEntry.EditState) {
                        case EditState.New:
                            {
                                // A pending creation goes through CreateEntryAsync in Server mode.
                                // That also swaps a negative local id for the server id and stores
                                // the server copy.
                                var res = await CreateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                return res;
                            }
                        case EditState.Changed:
                        case EditState.Deleted:
                            {
                                try {
                                    // The server copy is read first, both to detect conflicting
                                    // server edits and to find out whether the entry still exists.
                                    // A NotFoundException from this read, or from the update or
                                    // delete below, lands in the catch further down.
                                    var item = await serverApiService.GetEntryAsync(localEntry, section, date);
                                    if (localEntry.LastLocalSyncDateTime != null) {
                                        // One second of slack is allowed between the last local
                                        // sync and the server's UpdatedAt. For example, last sync
                                        // 10:00:00 with server update 10:00:00.8 passes, but a
                                        // server update at 10:00:02 throws
                                        // ServerDataChangedSyncException. When no sync time was
                                        // recorded, this check is skipped.
                                        if (((System.DateTime)localEntry.LastLocalSyncDateTime).AddSeconds(1) < item.UpdatedAt) {
                                            throw new ServerDataChangedSyncException();
                                        }
                                    }
                                    if (localEntry.EditState != EditState.Deleted) {
                                        try {
                                            // UpdateEntryAsync and DeleteEntryAsync receive the
                                            // entry with a Header. A missing one is filled with a
                                            // header carrying only the sync date.
                                            if (localEntry.Header == null) { localEntry.Header = new LabourHeader { Date = date }; }
                                            var result = await UpdateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                            return result;
                                        }
                                        catch (JalvaTro.Core.ApiService.InternalServerErrorException ex) {
                                            // Server-side 500 and bad-request errors from the
                                            // update are rethrown as delta-sync exception types.
                                            // Other exceptions pass through unchanged.
                                            throw new GalroVan.Core.Services.SyncServiceImplementations.DeltaSyncLocalChangesExceptionServerError();
                                        }
                                        catch (JalvaTro.Core.ApiService.InvalidRequestException ex) {
                                            throw new GalroVan.Core.Services.SyncServiceImplementations.DeltaSyncLocalChangesExceptionInvalidRequest();
                                        }
                                    }
                                    else {
                                        if (localEntry.Header == null) { localEntry.Header = new LabourHeader { Date = date }; }
                                        await DeleteEntryAsync(section,date,localEntry, RequiredDataSource.Server);
                                        // After a successful server delete, the local variable is
                                        // cleared, so the method falls through to return null.
                                        localEntry = null;
                                    }
                                }
                                catch (JalvaTro.Core.ApiService.NotFoundException ex) {
                                    if (localEntry.EditState == EditState.Deleted) {
                                        // A reverting entry missing on the server is re-created
                                        // there, then stored locally as Unknown under the server's
                                        // new id, with its sync time set from the server copy. The
                                        // row under the old id is removed.
                                        var newId = await serverApiService.PostCreateEntryAsync(section, date, localEntry);
                                        await offlineService.DeleteEntryAsync(localEntry);
                                        localEntry.Id = newId;
                                        localEntry.EditState = EditState.Unchanged;
                                        await offlineService.StoreEntryAsync(localEntry);
                                        // The entry is re-read from the store under its new id, so
                                        // the object returned reflects what was actually saved.
                                        localEntry = await offlineService.GetEntryAsync(localEntry.Id);

                                        var res = await serverApiService.GetEntryAsync(localEntry, section, date);

                                        localEntry.LastLocalSyncDateTime = res.UpdatedAt;
                                        await offlineService.StoreEntryAsync(localEntry);
                                        // EditState is set again after the store, so the object
                                        // returned is Unchanged whatever the store did to it.
                                        localEntry.EditState = EditState.Unchanged;
                                        return localEntry;
                                    }
                                    // A Changed entry that no longer exists on the server is
                                    // reported as server-deleted, and the local row is kept.
                                    throw new ServerDataNotFoundSyncException();
                                }
                                break;
                            }
                        case EditState.DeletedOnServer:
                            {
                                // With the default warning flag, an entry already removed on the
                                // server is reported as an error and kept locally. Passing false
                                // drops it locally and returns null.
                                if (deleteFromServerWarning) { throw new ServerDataNotFoundSyncException(); }
                                await offlineService.DeleteEntryAsync(localEntry);
                                return null;
                            }
                    }
                }
                return localEntry;
            }
            catch (JalvaTro.Core.ApiService.NotConnectedException ex) {
                throw new NotConnectedSyncException();
            }
            catch (JalvaTro.Core.ApiService.NotResponseException ex) {
                throw new NotResponseSyncException();
            }
        }

        /// <summary>
        /// Thin pass-through to the offline store. A null section is passed on as given.
        /// </summary>
        public async Task<List<LabourHeader>> GetLocalChangedHeaders(Section section = null)
        {
            return await offlineService.GetChangedHeaders(section);
        }

        /// <summary>
        /// Returns the ids of locally changed entries, filtered by section and date as the offline
        /// store applies them. Null arguments are passed on.
        /// </summary>
        public async Task<List<int>> GetLocalChangedEntriesId(Section section = null, System.DateTime? date = null)
        {
            return await offlineService.GetChangedEntriesIds(section,date);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            return await offlineService.GetLocalChangedSections();
        }

        /// <summary>
        /// Returns an empty list when offline. With a date, only that day's local header is
        /// processed, whether or not it changed. Without a date, all changed headers of the section
        /// are processed. Each header yields one result, and errors are recorded in ErrorType
        /// instead of being thrown.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, System.DateTime? date,System.Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var res = new List<RecordSyncResultInfo>();
            Day serverDay = null;
            if (ConnectivityService.IsConnected()) {
                var changedHeaders = new List<LabourHeader>();
                if (!date.HasValue) {
                    changedHeaders.AddRange(await offlineService.GetChangedHeaders(section));
                }
                else {
                    changedHeaders.Add(await offlineService.GetHeaderAsync(section, date.Value));
                }
                var count = 0;
                foreach (var header in changedHeaders) {
                    var syncResult = new RecordSyncResultInfo() { Id = header.Id, Section = section, SyncRecordType = SyncRecordType.Header };
                    // Progress is the share of headers done before this one, computed with integer
                    // division. With 3 headers, the reports are 0, 33 and 66, and 100 is never
                    // sent.
                    if (callBackMessageAction != null) { callBackMessageAction(DailyLogSyncServiceAction.SyncLocalHeaderChages, new SyncServiceActionTextValueObject() { Value = ((100 * count) / changedHeaders.Count), Text = header.Date.ToString() }); }
                    try {
                        syncResult.LocalEditState = header.EditState;
                        syncResult.Date = header.Date;
                        // The diary day is fetched only when the date differs from the previous
                        // header's, so consecutive headers for the same day share one lookup.
                        if ((serverDay == null) || (serverDay.Date != syncResult.Date)) {
                            var serverDays = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id, syncResult.Date, syncResult.Date);
                            serverDay = serverDays.FirstOrDefault();
                        }
                        // Non-working days and lock flags are checked before any write. The
                        // permanent lock is tested before the temporary and user locks, so when
                        // several are set the first match decides the error type.
                        if (serverDay.NonWorkingDay) {
                            syncResult.ErrorType = SyncErrorType.DayNonWorking;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.PernamentLock) > 0) {
                            syncResult.ErrorType = SyncErrorType.DayPermanentLock;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.TemporaryLock) > 0) {
                            syncResult.ErrorType = SyncErrorType.DayTemporaryLock;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.UserLock) > 0) {
                            syncResult.ErrorType = SyncErrorType.DayUserLock;
                        }
                        else {
                            try {
                                LabourHeader serverHeader;
                                try {
                                    serverHeader = await serverApiService.GetLaboursAsync(header.Section, header.Date);

                                    // The local and server descriptions are merged. If the server
                                    // text is empty, or the local text extends it, the local text
                                    // wins: for example, server "Crew A" and local "Crew A, B"
                                    // gives "Crew A, B". Otherwise the local text is appended on a
                                    // new line: server "Crew A" and local "Crew C" gives "Crew
                                    // A\nCrew C".
                                    if (!string.Equals(header.Description, serverHeader.Description)) {
                                        if (string.IsNullOrEmpty(serverHeader.Description) || (header.Description.Length > serverHeader.Description.Length &&
                                            header.Description.Substring(0, serverHeader.Description.Length) == serverHeader.Description)) {
                                            serverHeader.Description = header.Description;
                                        }else
                                            serverHeader.Description = $"{serverHeader.Description}\n{header.Description}";
                                    }
                                }
                                catch (JalvaTro.Core.ApiService.NotFoundException) {
                                    // With no header on the server, the local header is sent as it
                                    // is.
                                    serverHeader = header;
                                }

                                await SaveHeaderDescriptionAsync(serverHeader);
                                // The header is re-read in Server mode after saving, which stores
                                // the server's header and entries locally. If the connection is
                                // gone, the NotConnectedException falls to the general catch and
                                // is recorded as Other.
                                await GetHeaderAsync(serverHeader.Section, serverHeader.Date, RequiredDataSource.Server);
                            }
                            catch (ServerDataNotFoundSyncException ex) {
                                syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                            }
                        }
                    }
                    catch (ServerDataChangedSyncException ex) {
                        syncResult.ErrorType = SyncErrorType.ServerEntryChanged;
                    }
                    catch (ServerDataNotFoundSyncException ex) {
                        syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                    }
                    catch (System.Exception ex) {
                        syncResult.ErrorType = SyncErrorType.Other;
                    }
                    res.Add(syncResult);
                    count++;
                    }

            }

            return res;
        }

        /// <summary>
        /// Returns an empty list when offline. It syncs either one given entry id or all changed
        /// entries of the section, optionally for one date. Each entry is checked against its
        /// server day and replayed through SyncLocalEntry. Each entry normally yields one result,
        /// with failures recorded in ErrorType.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section,System.DateTime? date,int? entryId = null, System.Action<DailyLogSyncServiceAction,SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var res = new List<RecordSyncResultInfo>();
            Day serverDay = null;
            if (ConnectivityService.IsConnected()) {
                List<int> entriesIds;
                if (!entryId.HasValue) {
                    entriesIds = await offlineService.GetChangedEntriesIds(section, date);
                }
                else{
                    entriesIds = new List<int>() { entryId.Value};
                }
                var count = 0;
                // Ids are processed in descending order, so server-known positive ids come before
                // negative local ids. For example, {-2, 5, -1} is processed as 5, -1, -2.
                foreach (var id in entriesIds.OrderByDescending(o => o)) {
                    var syncEntryResult = new RecordSyncResultInfo() { Id = id, Section = section };
                    LabourEntry localEntry = null;
                    // Set when any step raises an API NotFoundException. The local row is then
                    // removed after the try block, once the entry has been loaded.
                    int needToDelete = 0;
                    try {
                        localEntry = await offlineService.GetEntryAsync(id);
                        if (callBackMessageAction != null) { callBackMessageAction(DailyLogSyncServiceAction.SyncLocalEntryChages, new SyncServiceActionTextValueObject() { Value = ((100 * count) / entriesIds.Count), Text = localEntry.Name }); }
                        syncEntryResult.LocalEditState = localEntry.EditState;
                        if (date.HasValue) {
                            syncEntryResult.Date = date.Value;
                        }
                        else {
                            // Without a date argument, the entry's own header supplies the date.
                            // It is also attached to the entry, which SyncLocalEntry otherwise
                            // fills with a bare header.
                            var localHeader = await offlineService.GetHeaderAsync(localEntry.LabourHeaderId, section);
                            localEntry.Header = localHeader;
                            syncEntryResult.Date = localHeader.Date;
                        }
                        if ((serverDay == null) || (serverDay.Date != syncEntryResult.Date)) {
                            var serverDays = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id, syncEntryResult.Date, syncEntryResult.Date);
                            serverDay = serverDays.FirstOrDefault();
                        }
                        // A revert on a locked day without the temporary lock cannot be
                        // applied, so the local change is dropped. No result is recorded for that
                        // entry.
                        if (serverDay.IsLocked && (localEntry.EditState == EditState.Deleted) && ((serverDay.LockInfo.Lock & Lock.TemporaryLock) <= 0)) {
                            await DeleteEntryAsync(section,syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                            continue;
                        }
                        // The same precedence as for headers applies: non-working first, then
                        // permanent, temporary and user locks.
                        if (serverDay.NonWorkingDay) {
                            syncEntryResult.ErrorType = SyncErrorType.DayNonWorking;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.PernamentLock) > 0) {
                            syncEntryResult.ErrorType = SyncErrorType.DayPermanentLock;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.TemporaryLock) > 0) {
                            syncEntryResult.ErrorType = SyncErrorType.DayTemporaryLock;
                        }
                        else if ((serverDay.LockInfo.Lock & Lock.UserLock) > 0) {
                            syncEntryResult.ErrorType = SyncErrorType.DayUserLock;
                        }
                        else {
                            try {
                                // The returned entry is discarded. Only exceptions affect the
                                // recorded result, so a successful sync leaves ErrorType unset.
                                await SyncLocalEntry(localEntry.Id,section,syncEntryResult.Date);
                            }
                            catch (ServerDataNotFoundSyncException ex) {
                                syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                            }
                        }
                    }
                    catch (ServerDataChangedSyncException ex) {
                        syncEntryResult.ErrorType = SyncErrorType.ServerEntryChanged;
                    }
                    catch (ServerDataNotFoundSyncException ex) {
                        syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                    }
                    catch (JalvaTro.Core.ApiService.NotFoundException) {
                        needToDelete = 1;
                    }
                    catch (System.Exception ex) {
                        syncEntryResult.ErrorType = SyncErrorType.Other;
                        // Unexpected errors are also passed to the callback with their message.
                        // The other catches report nothing through the callback.
                        if (callBackMessageAction != null) { callBackMessageAction(DailyLogSyncServiceAction.SyncLocalEntryChagesException,new SyncServiceActionTextValueObject() { Text = ex.Message }); }
                    }
                    if ((needToDelete == 1) && (localEntry != null)) {
                        // The local copy is deleted for a not-found error. The result is still
                        // added with no ErrorType set.
                        await DeleteEntryAsync(section, syncEntryResult.Date, localEntry,RequiredDataSource.Local);
                    }

                    res.Add(syncEntryResult);
                    count++;
                    localEntry = null;
                }
                return res;
            }
            return res;
        }

        /// <summary>
        /// Removes every locally stored labour record for the date and section, through the offline
        /// store alone.
        /// </summary>
        public async Task DeleteLocalDayDataAsync(Section section, System.DateTime date)
        {
            await offlineService.DeleteDayDataAsync(date, section);
        }

        /// <summary>
        /// Returns true only when a local header exists and its EditState is not Unchanged. A
        /// NotFoundException gives false silently. Any other exception is reported to App Center
        /// Crashes and also gives false.
        /// </summary>
        public async Task<bool> IsLocalHeaderChanged(Section section, System.DateTime date)
        {
            var res = false;
            try {
                var header = await GetHeaderAsync(section, date, RequiredDataSource.Local);
                if (header != null) {
                    res = (header.EditState != EditState.Unchanged);
                }
            }
            catch (JalvaTro.Core.ApiService.NotFoundException ex) {
                ;
            }
            catch (System.Exception ex) {
                Crashes.TrackError(ex);
            }
            return res;
        }

        /// <summary>
        /// When offline, an empty lookup model is returned instead of an error, so callers always
        /// receive non-null lists.
        /// </summary>
        public async Task<LabourEntryLookupsModel> GetLookupsAsync(Section section)
        {
            if (!ConnectivityService.IsConnected()) {
                return new LabourEntryLookupsModel
                {
                    Professions = new List<string>(),
                    History = new List<LabourEntryHistoryModel>(),
                    Partners = new List<string>()
                };
            }
            return await serverApiService.GetLookupsAsync(section);
        }

        /// <summary>
        /// When offline, the history comes from the offline store; when online, from the server.
        /// </summary>
        public async Task<List<LabourEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name)
        {
            if (!ConnectivityService.IsConnected()) {
                // offline
                return await offlineService.GetEntryHistoryAsync(section,name);
            }
            return await serverApiService.GetEntryHistoryCacheAsync(section, name);
        }

        /// <summary>
        /// The profession lookup follows the same connectivity switch as the history lookup.
        /// allRecords is passed through unchanged to whichever source is used.
        /// </summary>
        public async Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords = false)
        {
            if (!ConnectivityService.IsConnected()) {
                // offline
                return await offlineService.GetLabourEntryProfessionAsync(section, profession, allRecords);
            }
            return await serverApiService.GetLabourEntryProfessionAsync(section, profession, allRecords);
        }

        /// <summary>
        /// Requires a connection, throwing NotConnectedException otherwise. It returns the server's
        /// integer result as is and does not refresh the offline store.
        /// </summary>
        public async Task<int> ImportConvisionAsync(Section section, System.DateTime date)
        {
            int result = 0;

            if (!ConnectivityService.IsConnected()) { throw new NotConnectedException(); }
            result = await serverApiService.PostImportConvisionAsync(section, date);
            return result;
        }
    }
}
