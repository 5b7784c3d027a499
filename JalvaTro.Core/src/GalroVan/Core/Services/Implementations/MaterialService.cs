/*
 * Routes reads and writes of a section's daily material header and its entries to the server API,
 * the local offline store or both, according to a RequiredDataSource value and a connectivity
 * check. Writes that reach the server are followed by a server re-read, and the result is stored
 * locally with its UpdatedAt as the sync baseline. Writes kept offline leave an EditState on the
 * entry that marks it as pending. The sync methods later walk the pending headers and entries and
 * check the server's diary day for non-working and lock flags. They push each allowed change
 * through SaveHeaderDescriptionAsync or SyncLocalEntry and turn exceptions into per-record
 * RecordSyncResultInfo error types. Connectivity is queried again at each check instead of being
 * held in a field, so one method can see it change between steps.
 */
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Material;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Data.Classes;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data.Models.Sync;
using Microsoft.AppCenter.Crashes;

namespace GalroVan.Core.Services.Implementations
{
    public class MaterialService: IMaterialService, IMyDataService
    {
        /// <summary>
        /// All four dependencies come from the constructor and none is reassigned afterwards in
        /// this class; the diary API is used only by the two sync loops, to read a day's
        /// non-working and lock flags.
        /// </summary>
        private readonly IMaterialApiService serverApiService;
        private readonly IMaterialOfflineService offlineService;
        private IDiaryApiService diaryApiService;
        private ConnectivityService ConnectivityService;

        public MaterialService(IMaterialApiService materialApiService,
            IMaterialOfflineService materialOfflineService,
            ConnectivityService connectivityService,
            IDiaryApiService diaryApiService)
        {
            serverApiService = materialApiService;
            offlineService = materialOfflineService;
            this.diaryApiService = diaryApiService;
            ConnectivityService = connectivityService;
        }
         
        /// <summary>
        /// Online reads the server when connected and refreshes the local store; offline it falls
        /// back to the stored header. MandatoryServer throws when offline, and OfflineFirst asks
        /// the server only when the local read throws.
        /// </summary>
        public async Task<MaterialHeader> GetHeaderAsync(Section section, DateTime date, 
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            // If requiredServerData matches none of the four cases below, the switch does nothing
            // and null is returned.
            MaterialHeader result = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    {
                        if (!ConnectivityService.IsConnected())
                        {
                            throw new NotConnectedException();
                        }
                        // The header is fetched before anything is stored, so a failed fetch
                        // leaves the local store as it was; the header is then stored before its
                        // entries.
                        result = await serverApiService.GetMaterialsAsync(section, date);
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
                        // Any exception from the local read triggers the server read, not only a
                        // missing record; no connectivity check comes first, and the server result
                        // is not written back to the store.
                        try
                        {
                            result = await offlineService.GetHeaderAsync(section, date, true);
                        }
                        catch
                        {
                            result = await serverApiService.GetMaterialsAsync(section, date);
                        }
                        break;
                    }
                case RequiredDataSource.ServerFirst:
                    {
                        // While connected, a server failure propagates to the caller; it does not
                        // fall back to the local copy.
                        if (ConnectivityService.IsConnected())
                        {
                            result = await serverApiService.GetMaterialsAsync(section, date);
                            await offlineService.StoreHeaderAsync(result);
                            await offlineService.StoreHeaderEntriesAsync(result, true);
                        }
                        else
                        {
                            result = await offlineService.GetHeaderAsync(section, date, true);
                        }
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Server reads here are not written to the local store, unlike header reads.
        /// </summary>
        public async Task<MaterialEntry> GetEntryAsync(MaterialEntry entry, Section section, 
            DateTime date,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            // Stays null if requiredServerData matches none of the cases.
            MaterialEntry result = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                {
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }
                    // SyncLocalEntry uses this path to get the server's UpdatedAt for its conflict
                    // check, which is why nothing local is overwritten here.
                    result = await serverApiService.GetEntryAsync(entry, section, date);
                    break;
                }
                case RequiredDataSource.Local:
                {
                    // Looks the entry up by the entry object; SyncLocalEntry instead reads the
                    // stored entry by its integer id.
                    result = await offlineService.GetEntryAsync(entry);
                    break;
                }
                case RequiredDataSource.LocalFirst:
                {
                    try
                    {
                        result = await offlineService.GetEntryAsync(entry);
                    }
                    catch
                    {
                        result = await serverApiService.GetEntryAsync(entry, section, date);
                    }
                    break;
                }
                case RequiredDataSource.ServerFirst:
                {
                 
                    if (ConnectivityService.IsConnected())
                    {
                        result = await serverApiService.GetEntryAsync(entry, section, date);
                    }
                    else
                    {
                        result = await offlineService.GetEntryAsync(entry);
                    }
                    break;
                }
            }

            return result;
        }

        public async Task<MaterialEntry> CreateEntryAsync(Section section, DateTime date, MaterialEntry entry, 
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            // Marked as a local creation first so an offline store keeps it pending for upload;
            // the server paths reset it to None once posted.
            entry.EditState = EditState.New;
            // The argument itself is changed: its EditState, and on the server paths its Id, are
            // set even if a later server call throws.
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                {
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }

                    // The post returns the id the server assigned to the new entry.
                    int entryId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                    entry.EditState = EditState.Unchanged;
                    // A negative Id marks an entry that exists only locally; the local copy is
                    // removed before the Id is replaced by the server's, otherwise a second local
                    // row would survive next to the stored server entry.
                    if (entry.Id < 0)
                    {
                        await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
                    }

                    entry.Id = entryId;
                    // From here entry refers to what the server returns for the new id, so the
                    // caller gets the server's values rather than the object it passed in.
                    entry = await serverApiService.GetEntryAsync(entry, section, date);
                    // The server's UpdatedAt becomes the last sync time, the baseline later used
                    // to detect server-side changes.
                    entry.LastLocalSyncDateTime = entry.UpdatedAt;
                    // This path sets LastLocalSyncDateTime on the entry itself before storing; the
                    // LocalFirst and ServerFirst paths pass UpdatedAt to StoreEntryAsync as a
                    // second argument instead.
                    await offlineService.StoreEntryAsync(entry);
                    break;
                }
                case RequiredDataSource.Local:
                {
                    // Stored with EditState New, so the entry sync later posts it through
                    // CreateEntryAsync with the Server source.
                    await offlineService.StoreEntryAsync(entry);
                    break;
                }
                case RequiredDataSource.LocalFirst:
                {
                    try
                    {
                        // The server post runs only if the local store throws; it then follows the
                        // same remove-local-copy, replace-Id and re-read steps as the Server path.
                        await offlineService.StoreEntryAsync(entry);
                    }
                    catch
                    {
                        int entryId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                        entry.EditState = EditState.Unchanged;
                        if (entry.Id < 0)
                        {
                            await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
                        }

                        entry.Id = entryId;
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                    }
                    break;
                }
                case RequiredDataSource.ServerFirst:
                {
                                           
                    // While connected a failed post propagates and nothing is stored locally,
                    // though the argument already carries EditState New.
                    if (ConnectivityService.IsConnected())
                    {
                        int entryId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                        entry.EditState = EditState.Unchanged;
                        if (entry.Id < 0)
                        {
                            await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
                        }

                        entry.Id = entryId;
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                    }
                    else
                    {
                        // Offline the entry is stored with EditState New and whatever Id it
                        // already has.
                        await offlineService.StoreEntryAsync(entry);
                    }
                    break;
                }
            }
            return entry;
        }

        public async Task<MaterialEntry> UpdateEntryAsync(Section section, DateTime date, MaterialEntry entry, 
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false)
        {
            // An entry never uploaded stays marked as Create, so syncing still posts it instead of
            // trying to update a record the server lacks.
            if (entry.EditState != EditState.New)
            {
                entry.EditState = EditState.Changed;
            }
            // The Changed or New state set above is what the local-only paths store; the server
            // paths replace the entry with the server's copy.
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                {
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }
                    // The update is sent and the entry read back, so the returned entry carries
                    // server-set fields such as UpdatedAt, which becomes the new sync baseline.
                    await serverApiService.PutUpdateEntryAsync(section, date, entry);
                    entry = await serverApiService.GetEntryAsync(entry, section, date);
                    // Set after the re-read, so the copy that is stored and returned is marked as
                    // having no pending change.
                    entry.EditState = EditState.Unchanged;
                    // With disableServerChangesToLocal set, the server result is returned but the
                    // local store keeps its copy.
                    if (!disableServerChangesToLocal)
                    {
                        await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);    
                    }
                    break;
                }
                case RequiredDataSource.Local:
                {
                    // The stored entry keeps Changed, or New if it was never uploaded, for the
                    // entry sync to pick up.
                    await offlineService.StoreEntryAsync(entry);
                    break;
                }
                // OfflineFirst updates only the local store and leaves the upload to a later sync.
                case RequiredDataSource.LocalFirst:
                {
                    await offlineService.StoreEntryAsync(entry);
                    break;
                }
                case RequiredDataSource.ServerFirst:
                {
                    if (ConnectivityService.IsConnected())
                    {
                        // Same steps as the Server path; offline it stores locally instead of
                        // throwing.
                        await serverApiService.PutUpdateEntryAsync(section, date, entry);
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        entry.EditState = EditState.Unchanged;
                        if (!disableServerChangesToLocal)
                        {
                            await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                        }
                    }
                    else
                    {
                        await offlineService.StoreEntryAsync(entry);
                    }
                    break;
                }
            }
            return entry;
        }

        public async Task DeleteEntryAsync(Section section, DateTime date, MaterialEntry entry,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                {
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }
                    // The server delete runs first, so if it throws the local entry is kept.
                    await serverApiService.DeleteEntryAsync(section, date, entry);
                    // The local row is removed outright because the server already has the
                    // deletion.
                    await offlineService.DeleteEntryAsync(entry);
                    break;
                }
                case RequiredDataSource.Local:
                {
                    // Removes the row with nothing recorded for sync; CreateEntryAsync uses this
                    // to drop a local-only copy, and the entry sync uses it for entries missing on
                    // the server or deleted on a locked day.
                    await offlineService.DeleteEntryAsync(entry);
                    break;
                }
                case RequiredDataSource.LocalFirst:
                {
                    try
                    {
                        // Offline deletes are recorded for a later sync rather than removed, so
                        // the server deletion can still be sent.
                        await offlineService.SyncDeleteEntryAsync(entry);
                    }
                    catch
                    {
                        // Reached only when recording the delete fails locally; the server delete
                        // runs without a connectivity check first.
                        await serverApiService.DeleteEntryAsync(section, date, entry);
                        await offlineService.DeleteEntryAsync(entry);
                    }
                    break;
                }
                case RequiredDataSource.ServerFirst:
                {
                    // Online deletes go to the server first, so a server failure leaves the local
                    // entry in place.
                    if (ConnectivityService.IsConnected())
                    {
                        await serverApiService.DeleteEntryAsync(section, date, entry);
                        await offlineService.DeleteEntryAsync(entry);
                    }
                    else
                    {
                        // Offline the delete is recorded in the same way as the LocalFirst path.
                        await offlineService.SyncDeleteEntryAsync(entry);
                    }
                    break;
                }
            }
        }

        public async Task SaveHeaderDescriptionAsync(MaterialHeader header)
        {
            // Only the description is synced: online the header's Section, Date and Description
            // are posted and the local header is left as it was.
            if (!ConnectivityService.IsConnected())
            {
                // Offline the header is marked changed so the header sync picks it up later;
                // online it is posted directly.
                header.EditState = EditState.Changed;
                await offlineService.StoreHeaderAsync(header);
            }
            else
            {
                // The local store is not refreshed here; the header sync follows this call with a
                // Server GetHeaderAsync to reload it.
                await serverApiService.PostHeaderDescriptionAsync(header.Section, header.Date, header.Description);
            }
        }
        
        
        /// <summary>
        /// Pushes one stored entry to the server according to its EditState. It returns the server
        /// entry, the unchanged local entry, or null when the entry no longer exists or ends up
        /// deleted. NotConnectedException and NotResponseException raised anywhere inside are
        /// rethrown as their Sync counterparts, so sync callers handle a single family of
        /// exceptions.
        /// </summary>
        public async Task<MaterialEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true)
        {
            // Syncing needs the server; the connection is checked again before any server call
            // below.
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedSyncException();
            }

            try
            {
                MaterialEntry localEntry;
                try
                {
                    // A missing local entry becomes null and falls to the final else, so the
                    // method returns null without calling the server.
                    localEntry = await offlineService.GetEntryAsync(entryId);
                }
                catch (NotFoundOfflineException ex)
                {
                    localEntry = null;
                }

                // Entries with no pending local change are returned as they are without touching
                // the server.
                if (localEntry != null && localEntry.EditState != EditState.Unchanged)
                {
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }
                    if (localEntry.EditState == EditState.New)
                    {
                        // A locally created entry is posted as new; no server version exists to
                        // compare against.
                        return await CreateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                    }
                    else
                    {
                        try
                        {
                            // Uses the Server source, which throws NotConnectedException when
                            // offline and does not write to the local store.
                            MaterialEntry serverEntry = await GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);
                            // The one-second allowance absorbs timestamp rounding between the
                            // stored sync time and the server's UpdatedAt; anything newer than
                            // that means the server copy changed after the last local sync, so the
                            // local edit is refused instead of overwriting it.
                            if (localEntry.LastLocalSyncDateTime != null && localEntry.LastLocalSyncDateTime.Value.AddSeconds(1) < serverEntry.UpdatedAt)
                            {
                                // Example: synced at 10:00:00 and server UpdatedAt 10:00:00.8
                                // passes, since 10:00:01 is not earlier; UpdatedAt 10:00:02
                                // throws. With no stored sync time the check is skipped and the
                                // local edit is sent.
                                throw new ServerDataChangedSyncException();
                            }

                            if (localEntry.EditState == EditState.Changed)
                            {
                                // A missing Header is replaced by one carrying only the sync date,
                                // so the update call receives an entry that has a Header.
                                if (localEntry.Header == null)
                                {
                                    localEntry.Header = new MaterialHeader()
                                    {
                                        Date = date
                                    };
                                }

                                try
                                {
                                    // The Server update re-reads the entry and stores it locally
                                    // as Unchanged; server errors and invalid requests are
                                    // rethrown as DeltaSync exceptions, and other exceptions pass
                                    // through.
                                    return await UpdateEntryAsync(section, date, localEntry,
                                        RequiredDataSource.Server);
                                }
                                catch (InternalServerErrorException)
                                {
                                    throw new DeltaSyncLocalChangesExceptionServerError();
                                }
                                catch (InvalidRequestException)
                                {
                                    throw new DeltaSyncLocalChangesExceptionInvalidRequest();
                                }
                            }
                            else if (localEntry.EditState == EditState.Deleted)
                            {
                                // Same placeholder Header as in the update branch, here before the
                                // delete is sent.
                                if (localEntry.Header == null)
                                {
                                    localEntry.Header = new MaterialHeader()
                                    {
                                        Date = date
                                    };
                                }
                                // The Server delete removes the entry both on the server and
                                // locally.
                                await DeleteEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                localEntry = null;
                            }

                            // After a delete localEntry is null, and the server copy read before
                            // the change is returned.
                            return serverEntry;
                        }
                        catch (NotFoundException ex)
                        {
                        }

                        // Reached only when the server no longer has the entry: a pending delete
                        // is done locally, otherwise the caller chooses between a warning and
                        // dropping the local copy.
                        if (localEntry.EditState == EditState.Deleted)
                        {
                            // The server already lacks the entry, so only the local row is removed
                            // and the pending delete is finished.
                            await offlineService.DeleteEntryAsync(localEntry);
                        }
                        else if (deleteFromServerWarning)
                        {
                            // Lets the caller report that the entry is missing on the server
                            // instead of silently dropping the local edit.
                            throw new ServerDataNotFoundSyncException();
                        }
                        else
                        {
                            await offlineService.DeleteEntryAsync(localEntry);
                        }
                        // Every path that does not throw after a server not-found ends here with
                        // null.
                        return null;
                    }
                }
                else
                {
                    // nothing changed
                    return localEntry;
                }
            }
            catch (NotConnectedException ex)
            {
                // The outer catches cover the whole body, including calls made through
                // CreateEntryAsync, UpdateEntryAsync and DeleteEntryAsync.
                throw new NotConnectedSyncException();
            }
            catch (NotResponseException ex)
            {
                throw new NotResponseSyncException();
            }
        }
        

        /// <summary>
        /// These three methods pass straight through to the offline store; the sync loops below use
        /// the same store queries to choose what to upload.
        /// </summary>
        public async Task<List<MaterialHeader>> GetLocalChangedHeaders(Section section = null)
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
        /// Pushes the descriptions of a section's changed headers to the server. With no date it
        /// takes every changed header, otherwise only the header for that date. It returns one
        /// result per header that reaches the result step, and an empty list when offline. A header
        /// on a non-working or locked day gets an error type and is not uploaded.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section,
            DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            List<RecordSyncResultInfo> res = new List<RecordSyncResultInfo>();
            Day serverDay = null;
            if (ConnectivityService.IsConnected())
            {
                List<MaterialHeader> changedHeaders = new List<MaterialHeader>();
                if (!date.HasValue)
                {
                    changedHeaders.AddRange(await this.offlineService.GetChangedHeaders(section));
                }
                else
                {
                    // With a date, the stored header is taken whatever its EditState, so an
                    // unchanged header on that date is processed too.
                    changedHeaders.Add(await offlineService.GetHeaderAsync(section, date.Value, false));
                }
                
                // Counts finished headers for the progress percentage passed to the callback.
                int count = 0;
                foreach (MaterialHeader header in changedHeaders)
                {
                    RecordSyncResultInfo syncResult =
                        new RecordSyncResultInfo()
                        {
                            Id = header.Id,
                            Section = section,
                            SyncRecordType = SyncRecordType.Header,
                        };

                    if (callBackMessageAction != null)
                    {
                        // Integer progress is reported before each header; with four headers the
                        // values are 0, 25, 50 and 75, and 100 is never sent here.
                        callBackMessageAction(
                            DailyLogSyncServiceAction.SyncLocalHeaderChages,
                            new SyncServiceActionTextValueObject()
                            {
                                Value = (100 * count) / changedHeaders.Count,
                                Text = header.Date.ToString()
                            });
                    }

                    try
                    {
                        try
                        {
                            // Filled before any server call, so even a failed result carries the
                            // local state and date.
                            syncResult.LocalEditState = header.EditState;
                            syncResult.Date = header.Date;

                            // The day is fetched only when the date changes between items, so
                            // consecutive items on one date share a single server call;
                            // FirstOrDefault gives null if the server returns no day.
                            if (serverDay == null || (
                                serverDay.Date != syncResult.Date))
                            {
                                var days = await this.diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId,
                                    section.Diary.Id, syncResult.Date, syncResult.Date, false);
                                serverDay = days.FirstOrDefault();
                            }

                            // The checks run in this order and the first match wins; a day with
                            // both a permanent and a user lock is reported as permanently locked.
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
                                    MaterialHeader serverHeader;
                                    try
                                    {
                                        // The server header is read fresh so the merge below works
                                        // on the current server text.
                                        serverHeader = await this.serverApiService.GetMaterialsAsync(header.Section, header.Date);
                                        if (!String.Equals(header.Description, serverHeader.Description))
                                        {
                                            // If the local text only appends to the server text,
                                            // the local text replaces it; any other difference
                                            // keeps both, server text first, joined by a newline.
                                            // Example: server "Delivery", local "Delivery late"
                                            // gives "Delivery late"; server "A", local "B" gives
                                            // "A\nB".
                                            if (String.IsNullOrEmpty(serverHeader.Description) || (header.Description.Length > serverHeader.Description.Length &&
                                                header.Description.Substring(0, serverHeader.Description.Length) == serverHeader.Description))
                                            {
                                                // An empty or null server text also takes this
                                                // branch, so the local text is used unchanged.
                                                serverHeader.Description = header.Description;
                                            }
                                            else
                                            {
                                                // A shorter or different local text is never
                                                // dropped; for example server "Delivery late" and
                                                // local "Delivery" give "Delivery late\nDelivery".
                                                serverHeader.Description =
                                                    $"{serverHeader.Description}\n{header.Description}";
                                            }
                                        }
                                    }
                                    catch (NotFoundException ex)
                                    {
                                        // With no header on the server, the local header is sent
                                        // as it is.
                                        serverHeader = header;
                                    }

                                    // Reloading from the server right after saving refreshes the
                                    // local header and its entries with the merged result.
                                    await this.SaveHeaderDescriptionAsync(serverHeader);
                                    await this.GetHeaderAsync(serverHeader.Section, serverHeader.Date,
                                        RequiredDataSource.Server);
                                }
                                catch (ServerDataNotFoundSyncException ex)
                                {
                                    // Raised by the save or reload calls; recorded as a deleted
                                    // server record rather than stopping the loop.
                                    syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                                }
                            }
                        }
                        catch (ServerDataChangedSyncException ex)
                        {
                            // Sync exceptions are turned into error types so the remaining headers
                            // are still processed.
                            syncResult.ErrorType = SyncErrorType.ServerEntryChanged;
                        }
                        catch (ServerDataNotFoundSyncException ex)
                        {
                            syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure, including a failed diary day read, is recorded as
                            // Other for this header only.
                            syncResult.ErrorType = SyncErrorType.Other;
                        }

                        // Only results that reached this point are recorded and counted; a
                        // NotFoundException here skips both and saves the header again.
                        res.Add(syncResult);
                        count++;
                    }
                    catch (NotFoundException ex)
                    {
                        await this.SaveHeaderDescriptionAsync(header);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns one result per processed entry; when not connected the list is empty and nothing
        /// is uploaded.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(
            Section section, DateTime? date, int? entryId = null, 
            Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            List<RecordSyncResultInfo> res = new List<RecordSyncResultInfo>();
            Day serverDay = null;
            if (ConnectivityService.IsConnected())
            {
                List<int> entriesIds;
                if (!entryId.HasValue)
                {
                    // With no entryId, all changed entry ids for the section, optionally limited
                    // to one date, are synced.
                    entriesIds = await offlineService.GetChangedEntriesIds(section, date);
                }
                else
                {
                    // A single requested id is processed whatever its EditState; SyncLocalEntry
                    // then returns at once if nothing is pending.
                    entriesIds = new List<int>() { entryId.Value };
                }

                int count = 0;
                // Ids are visited from highest to lowest, so positive server ids come before
                // negative local-only ids.
                foreach (var id in entriesIds.OrderByDescending((o) => o))
                {
                    RecordSyncResultInfo syncEntryResult =
                        new RecordSyncResultInfo()
                        {
                            Id = id,
                            Section = section,
                        };

                    MaterialEntry localEntry = null;

                    bool notFoundOnServer = false;
                    try
                    {
                        // If this read throws, localEntry stays null, no progress is reported for
                        // this id and the exception goes to the catches below.
                        localEntry = await offlineService.GetEntryAsync(id);

                        if (callBackMessageAction != null)
                        {
                            callBackMessageAction(
                                DailyLogSyncServiceAction.SyncLocalEntryChages,
                                new SyncServiceActionTextValueObject()
                                {
                                    Value = (100 * count) / entriesIds.Count,
                                    Text = localEntry.Name
                                });
                        }

                        syncEntryResult.LocalEditState = localEntry.EditState;
                        // With a date the stored header is not loaded; otherwise the entry's
                        // header is read to find its date and attached to the entry.
                        if (date.HasValue)
                        {
                            syncEntryResult.Date = date.Value;
                        }
                        else
                        {
                            var header = await this.offlineService.GetHeaderAsync(localEntry.MaterialHeaderId, section);
                            localEntry.Header = header;
                            syncEntryResult.Date = header.Date;
                        }
                        

                        // The day is cached across iterations and refetched only when the date
                        // changes; because ids are sorted by value and not by date, entries on
                        // alternating dates cause a fetch for each one.
                        if (serverDay == null || (
                            serverDay.Date != syncEntryResult.Date))
                        {
                            var days = await this.diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId,
                                section.Diary.Id, syncEntryResult.Date, syncEntryResult.Date, false);
                            serverDay = days.FirstOrDefault();
                        }

                        // Deleting an entry on a locked day only drops the local copy and skips
                        // the rest of the loop, so no result is recorded for this id; a section
                        // lock falls through to the normal lock checks instead.
                        if (serverDay.IsLocked &&
                            localEntry.EditState == EditState.Deleted &&
                            (serverDay.LockInfo.Lock & Lock.TemporaryLock) <= 0)
                        {
                            //There is no issue if day locked in case deleting entries
                            await this.DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                            continue;
                        }

                        // Same order as in the header sync: non-working first, then permanent,
                        // temporary and user locks.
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
                                // The returned entry is not used; SyncLocalEntry reads the entry
                                // by id from the store again and decides from its EditState what
                                // to send.
                                await SyncLocalEntry(localEntry.Id, section, syncEntryResult.Date, true);
                            }
                            catch (ServerDataNotFoundSyncException ex)
                            {
                                // A server-missing entry is reported here rather than deleted,
                                // since true is passed for deleteFromServerWarning.
                                syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                            }
                        }
                    }
                    catch (ServerDataChangedSyncException ex)
                    {
                        syncEntryResult.ErrorType = SyncErrorType.ServerEntryChanged;
                    }
                    catch (ServerDataNotFoundSyncException ex)
                    {
                        syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                    }
                    catch (NotFoundException ex)
                    {
                        // A not-found reaching this point sets no error type, so the result is
                        // added with its default ErrorType and the local copy is removed below.
                        notFoundOnServer = true;
                    }
                    catch (Exception ex)
                    {
                        // Besides the Other result, the exception message is sent to the callback
                        // as a separate action so the caller can show it.
                        syncEntryResult.ErrorType = SyncErrorType.Other;
                        if (callBackMessageAction != null)
                        {
                            callBackMessageAction(
                                DailyLogSyncServiceAction.SyncLocalEntryChagesException,
                                new SyncServiceActionTextValueObject()
                                {
                                    Text = ex.Message,
                                }
                            );
                        }
                    }

                    // An entry the server no longer has is removed locally so it is not offered
                    // for upload again; localEntry is null when the local read itself failed.
                    if (notFoundOnServer && localEntry != null)
                    {
                        // Uses the Local source, so the row is removed without recording a delete
                        // for the next sync.
                        await this.DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                    }
                    // Every id that was not skipped above gets a result, whether it succeeded or
                    // failed.
                    res.Add(syncEntryResult);
                    count++;
                    localEntry = null;
                }

                // Both returns give the same list; offline it is empty.
                return res;
            }

            return res;
        }
        
        public async Task DeleteLocalDayDataAsync(Section section, DateTime date)
        {
            // Only the offline store is called; nothing is sent to the server from here.
            await offlineService.DeleteDayDataAsync(date, section);
        }

        /// <summary>
        /// Any failure to read the local header counts as no change; errors other than not-found
        /// are still reported to crash tracking.
        /// </summary>
        public async Task<bool> IsLocalHeaderChanged(Section section, DateTime date)
        {
            bool res = false;
            try
            {
                // The Local source reads only the store; a null header leaves the result false.
                MaterialHeader header = await this.GetHeaderAsync(section, date, RequiredDataSource.Local);
                if (header != null)
                {
                    // New and Deleted headers count as changed as well as Changed.
                    res = (header.EditState != EditState.Unchanged);
                }
            }
            catch (NotFoundException ex)
            {
                //ignored
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                //ignored
            }

            return res;
        }

        /// <summary>
        /// Offline there are no lookups, so empty lists are returned instead of null to keep
        /// callers from null checks.
        /// </summary>
        public async Task<MaterialEntryLookupsModel> GetLookupsAsync(Section section)
        {
            if (!ConnectivityService.IsConnected())
            {
                return new MaterialEntryLookupsModel()
                {
                    Owners = new List<string>(),
                    History = new List<MaterialEntryHistoryModel>(),
                    Partners = new List<string>(),
                    Units = new List<string>()
                };
            }

            // Online the lookups come from the server without being cached locally here.
            return await serverApiService.GetLookupsAsync(section);
        }

        /// <summary>
        /// Offline the history comes from the local store; owners and units below return empty
        /// lists instead.
        /// </summary>
        public async Task<List<MaterialEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name)
        {
            if (!ConnectivityService.IsConnected())
            {
                return await offlineService.GetEntryHistoryAsync(section, name);
            }

            // Online the server's history is returned and not written to the local store.
            return await serverApiService.GetEntryHistoryCacheAsync(section, name);
        }

        public async Task<List<string>> GetMaterialEntryOwnersAsync(Section section, string owner)
        {
            if (!ConnectivityService.IsConnected())
            {
                // Offline this gives an empty list, so callers cannot tell a lack of connection
                // from no matching owners.
                return new List<string>();
            }

            return await serverApiService.GetMaterialEntryOwnersAsync(section, owner);
        }

        public async Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit)
        {
            if (!ConnectivityService.IsConnected())
            {
                // Same as for owners: an empty list offline, whatever the search text.
                return new List<string>();
            }

            return await serverApiService.GetMaterialEntryUnitsAsync(section, unit, false);
        }
    }
}
