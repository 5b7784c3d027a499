/*
 * Routes reads and writes of day entries and their headers between a remote API and a local
 * offline store, picking the path from a RequiredDataSource mode and the current connectivity.
 * After each server create or update the entry is read back from the server, and that copy is
 * cached locally unless disableServerChangesToLocal is set, so the offline store follows server
 * state. Offline edits are stored with an EditState of New, Changed or Deleted.
 * SyncLocalEntriesIfConnected later walks those pending ids, checks the server day's lock flags
 * and calls SyncLocalEntry, which replays each edit and raises conflict exceptions when the server
 * copy has moved on. Report, notification and specification calls go to the server only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalroVan.Core;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;
using JalvaTro.Data.Models.Sync;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Implements both the entry service and the pending-change sync contract, and holds no state
    /// beyond the injected services.
    /// </summary>
    public class OtherService : IOtherService, IMyDataService
    {
        /// <summary>
        /// Remote API for entries, headers, reports and lookups; every method with a server path
        /// goes through it.
        /// </summary>
        private readonly IOtherApiService serverApiService;
        /// <summary>
        /// Local store that keeps headers and entries along with their EditState, and answers the
        /// queries for pending changes.
        /// </summary>
        private readonly IOtherOfflineService offlineService;
        /// <summary>
        /// Used only while syncing, to push a local entry's attachments to the server id of that
        /// entry.
        /// </summary>
        private readonly IEntryAttachmentService attachmentDataService;
        /// <summary>
        /// Used only to read the server's day record, for its lock flags and non-working status,
        /// while syncing.
        /// </summary>
        private IDiaryApiService diaryApiService;

        /// <summary>
        /// Consulted at the start of each server path; some methods check it again partway through.
        /// </summary>
        private ConnectivityService ConnectivityService { get; set; }

        public OtherService(IOtherApiService otherApiService, IOtherOfflineService otherOfflineService, ConnectivityService connectivityService,
            IDiaryApiService diaryApiService,
            IEntryAttachmentService attachmentDataService)
        {
            serverApiService = otherApiService;
            offlineService = otherOfflineService;
            this.diaryApiService = diaryApiService;
            this.attachmentDataService = attachmentDataService;
            ConnectivityService = connectivityService;
        }

        /// <summary>
        /// Loads a day's header with its entries. ServerFirst uses the server when connected and
        /// the local store otherwise. Server demands a connection. LocalFirst reads locally and
        /// falls back to the server on any exception. Local never touches the server.
        /// </summary>
        public async Task<OtherHeader> GetOtherHeaderAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            OtherHeader result = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        // Each server read is mirrored into the local store before it is returned,
                        // so a later Local read sees the same data.
                        result = await serverApiService.GetOthersAsync(section, date);
                        // The local day data is cleared before the new header and entries are
                        // stored, so rows left from an earlier download do not stay next to the
                        // fresh ones. The server's entry list is handed to the delete call.
                        await offlineService.DeleteDayDataAsync(date, section, false, result.OtherEntries.ToList());
                        await offlineService.StoreHeaderAsync(result);
                        await offlineService.StoreHeaderEntriesAsync(result, true);
                    }
                    else
                    {
                        result = await offlineService.GetHeaderAsync(section, date);
                    }
                    break;
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                    {
                        // Server mode fails fast while offline instead of quietly serving local
                        // data.
                        throw new NotConnectedException();
                    }
                    result = await serverApiService.GetOthersAsync(section, date);
                    await offlineService.DeleteDayDataAsync(date, section, false, result.OtherEntries.ToList());
                    await offlineService.StoreHeaderAsync(result);
                    await offlineService.StoreHeaderEntriesAsync(result, true);
                    break;
                case RequiredDataSource.LocalFirst:
                    try
                    {
                        result = await offlineService.GetHeaderAsync(section, date);
                    }
                    catch
                    {
                        result = await serverApiService.GetOthersAsync(section, date);
                    }
                    break;
                case RequiredDataSource.Local:
                    result = await offlineService.GetHeaderAsync(section, date);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same four-mode dispatch as GetOtherHeaderAsync, for a single entry. Here the server
        /// result is not written to the local store in any mode.
        /// </summary>
        public async Task<OtherEntry> GetEntryAsync(OtherEntry entry, Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            OtherEntry result = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        result = await serverApiService.GetEntryAsync(entry, section, date);
                    }
                    else
                    {
                        // The offline lookup takes only the entry, while the server lookup also
                        // needs the section and date.
                        result = await offlineService.GetEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }
                    result = await serverApiService.GetEntryAsync(entry, section, date);
                    break;
                case RequiredDataSource.LocalFirst:
                    try
                    {
                        result = await offlineService.GetEntryAsync(entry);
                    }
                    catch
                    {
                        result = await serverApiService.GetEntryAsync(entry, section, date);
                    }
                    break;
                case RequiredDataSource.Local:
                    result = await offlineService.GetEntryAsync(entry);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Creates an entry and returns the instance that now represents it: the server's freshly
        /// read copy after a server create, or the same object after a local store.
        /// </summary>
        public async Task<OtherEntry> CreateEntryAsync(Section section, DateTime date, OtherEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool requireClientTimeForOffline = false)
        {
            // New is set before any branch, so an entry stored only locally stays marked as a
            // pending create for the sync.
            entry.EditState = EditState.New;
            switch (requiredServerData)
            {
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        // The server assigns the real id. The entry then counts as Unchanged
                        // because it now matches the server.
                        int entryId = await serverApiService.PostCreateEntryAsync(section, date, entry);
                        entry.EditState = EditState.Unchanged;
                        // A negative id marks an entry that until now lived only in the local
                        // store. That local row is removed before the id is replaced, or it would
                        // stay behind as a duplicate under its old id.
                        if (entry.Id < 0)
                        {
                            await DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
                        }
                        // This sets the id on the caller's object itself, before the local
                        // variable is pointed at the server copy. SyncLocalEntry relies on this
                        // when it refetches by localEntry.
                        entry.Id = entryId;
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        // The server copy is cached, with its UpdatedAt passed along as the sync
                        // reference time.
                        await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                    }
                    else
                    {
                        // When requireClientTimeForOffline is set, an offline create is refused
                        // unless the entry has a Location.
                        if (requireClientTimeForOffline && entry.Location == null)
                        {
                            throw new RequireClientTimeForOfflineException();
                        }
                        await offlineService.StoreEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.Server:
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
                        // Unlike the other branches, this copies UpdatedAt into
                        // LastLocalSyncDateTime itself before a plain store. SyncLocalEntry later
                        // compares that value with the server's UpdatedAt to detect changes made
                        // elsewhere.
                        entry.LastLocalSyncDateTime = entry.UpdatedAt;
                        await offlineService.StoreEntryAsync(entry);
                    }
                    else
                    {
                        throw new NotConnectedException();
                    }
                    break;
                case RequiredDataSource.LocalFirst:
                    // In LocalFirst, a failed local store and the missing-Location check both land
                    // in the catch below and lead to a server create.
                    try
                    {
                        if (requireClientTimeForOffline && entry.Location == null)
                        {
                            throw new RequireClientTimeForOfflineException();
                        }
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
                case RequiredDataSource.Local:
                    if (requireClientTimeForOffline && entry.Location == null)
                    {
                        throw new RequireClientTimeForOfflineException();
                    }
                    await offlineService.StoreEntryAsync(entry);
                    break;
            }
            return entry;
        }

        /// <summary>
        /// Marks the entry as edited and saves it by the chosen mode, returning either the server's
        /// reread copy or the same object.
        /// </summary>
        public async Task<OtherEntry> UpdateEntryAsync(Section section, DateTime date, OtherEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false)
        {
            // An entry still marked New has never reached the server, so it stays New and the sync
            // creates it rather than updating it.
            if (entry.EditState != EditState.New)
            {
                entry.EditState = EditState.Changed;
            }

            switch (requiredServerData)
            {
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        // After the PUT, the entry is reread so the caller gets server-computed
                        // fields such as UpdatedAt.
                        await serverApiService.PutUpdateEntryAsync(section, date, entry);
                        entry = await serverApiService.GetEntryAsync(entry, section, date);
                        entry.EditState = EditState.Unchanged;
                        // With disableServerChangesToLocal set, the local copy is not replaced by
                        // the server version, and the local store keeps whatever it held before.
                        if (!disableServerChangesToLocal)
                        {
                            await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
                        }
                    }
                    else
                    {
                        // Offline, the entry is stored with its Changed or New state, which queues
                        // it for SyncLocalEntry.
                        await offlineService.StoreEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.Server:
                    if (ConnectivityService.IsConnected())
                    {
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
                        throw new NotConnectedException();
                    }
                    break;
                // LocalFirst has no server fallback here and behaves exactly like Local.
                case RequiredDataSource.LocalFirst:
                    {
                        await offlineService.StoreEntryAsync(entry);
                        break;
                    }
                case RequiredDataSource.Local:
                    await offlineService.StoreEntryAsync(entry);
                    break;
            }
            return entry;
        }

        /// <summary>
        /// Deletes an entry by mode. When the server is involved, the server delete runs first, so
        /// the local row is removed only after the server call returned without throwing.
        /// </summary>
        public async Task DeleteEntryAsync(Section section, DateTime date, OtherEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            switch (requiredServerData)
            {
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        await serverApiService.DeleteEntryAsync(section, date, entry);
                        await offlineService.DeleteEntryAsync(entry);
                    }
                    else
                    {
                        // Offline, the store's sync-delete call is used instead of the plain
                        // removal that follows a server delete.
                        await offlineService.SyncDeleteEntryAsync(entry);
                    }
                    break;
                case RequiredDataSource.Server:
                    if (ConnectivityService.IsConnected())
                    {
                        await serverApiService.DeleteEntryAsync(section, date, entry);
                        await offlineService.DeleteEntryAsync(entry);
                    }
                    else
                    {
                        throw new NotConnectedException();
                    }
                    break;
                case RequiredDataSource.LocalFirst:
                    {
                        try
                        {
                            // If the local sync-delete throws, the delete goes to the server and
                            // the local row is then removed outright.
                            await offlineService.SyncDeleteEntryAsync(entry);
                        }
                        catch
                        {
                            await serverApiService.DeleteEntryAsync(section, date, entry);
                            await offlineService.DeleteEntryAsync(entry);
                        }

                        break;
                    }

                case RequiredDataSource.Local:
                    // Used by the sync and create paths to drop a local row without contacting the
                    // server.
                    await offlineService.DeleteEntryAsync(entry);
                    break;
            }
        }

        /// <summary>
        /// The report, reference, notification and specification methods below exist only on the
        /// server. Each throws NotConnectedException when offline instead of falling back to local
        /// data.
        /// </summary>
        public async Task UploadOtherEntryReportAsync(Section section, OtherEntry entry, string fileName, CancellationToken cancellationToken, Stream stream)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            await serverApiService.UploadOtherEntryReportAsync(section, entry, fileName, cancellationToken, stream);
        }

        public async Task<List<OtherEntry>> GetOtherEntryReferencesList(Section section, OtherEntry entry)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            return await serverApiService.GetOtherEntryReferencesList(section, entry);
        }

        public async Task UploadOtherEntryAuthorizedReportAsync(Section section, OtherEntry entry, string fileName, CancellationToken cancellationToken, Stream stream)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            await serverApiService.UploadOtherEntryAuthorizedReportAsync(section, entry, fileName, cancellationToken, stream);
        }

        public async Task<Stream> DownloadOtherEntryReportAsync(Section section, OtherEntry entry, CancellationToken cancellationToken, bool forSigning = false)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            // The API result is wrapped in a new MemoryStream, which the caller owns and must
            // dispose.
            return new MemoryStream(await serverApiService.DownloadOtherEntryReportAsync(section, entry, cancellationToken, forSigning));
        }

        public async Task<List<OtherEntryNotificationModel>> GetOtherEntryNotificationsListAsync(Section section, OtherEntry entry)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            return await serverApiService.GetOtherEntryNotificationsListAsync(section, entry);
        }

        public async Task SendOtherEntryNotificationAsync(Section section, OtherEntry entry, Int32[] authorizedPersonIds)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            await serverApiService.PostSendOtherEntryNotificationAsync(section, entry, authorizedPersonIds);
        }

        /// <summary>
        /// Pushes one locally edited entry to the server and returns the resulting entry, null when
        /// the entry ended up deleted or missing, or the local entry itself when nothing is
        /// pending. Connection and no-response failures come out as the sync-specific exception
        /// types.
        /// </summary>
        public async Task<OtherEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedSyncException();
            }
            try
            {
                OtherEntry localEntry = null;
                // An entry missing from the local store is treated the same as one with no pending
                // changes.
                try
                {
                    localEntry = await offlineService.GetEntryAsync(entryId);
                }
                catch (NotFoundOfflineException)
                {
                    localEntry = null;
                }

                // Only entries with a pending EditState are replayed. An Unchanged entry, or a
                // null, is returned as is.
                if ((localEntry != null) && (localEntry.EditState != EditState.Unchanged))
                {
                    // Connectivity is checked again here. A loss is turned into
                    // NotConnectedSyncException by the outer catch.
                    if (!ConnectivityService.IsConnected())
                    {
                        throw new NotConnectedException();
                    }
                    if (localEntry.EditState == EditState.New)
                    {
                        OtherEntry otherEntry = null;
                        try
                        {
                            // A pending create is replayed in Server mode, which also deletes a
                            // negative-id local row and caches the server copy.
                            otherEntry = await CreateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                        }
                        catch (InvalidRequestException ex)
                        {
                            // If the server rejects the create because the entry it references no
                            // longer exists, the reference is cleared and the create is tried once
                            // more. Any other invalid request goes back to the caller.
                            if (ex.Error != null && ex.Error.Code == "referenced-other-entry-not-found")
                            {
                                localEntry.ReferencedOtherEntryId = null;
                                localEntry.ReferencedOtherEntry = null;
                                otherEntry = await CreateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                            }
                            else
                            {
                                throw ex;
                            }
                        }
                        // Attachments are uploaded against the new server id, and the entry is
                        // read again so the returned copy includes them. localEntry carries the
                        // server id at this point because CreateEntryAsync changed it in place.
                        if (localEntry.Attachments != null)
                        {
                            await attachmentDataService.SyncAttachmentsToServer(localEntry.Attachments, otherEntry.Id, section);
                            otherEntry = await GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);
                        }
                        return otherEntry;
                    }
                    else
                    {
                        try
                        {
                            // The current server copy is read first. If the server no longer has
                            // the entry, the NotFoundException skips to the handling after this
                            // try block.
                            OtherEntry residualEntry = await GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);

                            // A server copy updated more than one second after the last local sync
                            // means it changed elsewhere. Example: last sync at 10:00:00.5 and
                            // server update at 10:00:01.2 gives 10:00:01.5, which is not earlier,
                            // so no conflict is seen; a server update at 10:00:02 is a conflict.
                            if (localEntry.LastLocalSyncDateTime != null && localEntry.LastLocalSyncDateTime.Value.AddSeconds(1.0) < residualEntry.UpdatedAt)
                            {
                                if (localEntry.Attachments != null)
                                {
                                    // Attachments are pushed even when a conflict is about to be
                                    // raised below.
                                    await attachmentDataService.SyncAttachmentsToServer(localEntry.Attachments, residualEntry.Id, section);
                                }
                                // A conflict is raised only when the edited fields really differ,
                                // or when the local edit is a delete. If the fields already match,
                                // the server copy is refetched, cached and returned.
                                if (!CompareEntryFields(localEntry, residualEntry) || localEntry.EditState == EditState.Deleted)
                                {
                                    throw new ServerDataChangedSyncException();
                                }
                                else
                                {
                                    residualEntry = await GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);
                                    await offlineService.StoreEntryAsync(residualEntry, residualEntry.UpdatedAt);
                                    return residualEntry;
                                }
                            }

                            if (localEntry.EditState == EditState.Changed)
                            {
                                try
                                {
                                    // The header is filled in with just the sync date when the
                                    // local entry has none.
                                    if (localEntry.Header == null)
                                    {
                                        localEntry.Header = new OtherHeader { Date = date };
                                    }

                                    if (localEntry.Attachments != null)
                                    {
                                        await attachmentDataService.SyncAttachmentsToServer(localEntry.Attachments, residualEntry.Id, section);
                                    }

                                    // A server update is sent only if a compared field differs.
                                    // Otherwise the server copy is cached as the new local state
                                    // and no PUT is made.
                                    if (!CompareEntryFields(localEntry, residualEntry))
                                    {
                                        return await UpdateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                    }
                                    else
                                    {
                                        await offlineService.StoreEntryAsync(residualEntry, residualEntry.UpdatedAt);
                                        return residualEntry;
                                    }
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

                            // A pending delete is replayed against the server, which also removes
                            // the local row. The server copy read before the delete is what gets
                            // returned.
                            if (localEntry.EditState == EditState.Deleted)
                            {
                                if (localEntry.Header == null)
                                {
                                    localEntry.Header = new OtherHeader { Date = date };
                                }
                                await DeleteEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                localEntry = null;
                            }
                            return residualEntry;
                        }
                        catch (NotFoundException)
                        {

                        }


                        if (localEntry != null)
                        {
                            // A local delete of an entry the server no longer has is finished
                            // locally. For any other edit, the caller either gets
                            // ServerDataNotFoundSyncException or, with the warning turned off,
                            // loses the local copy.
                            if (localEntry.EditState == EditState.Deleted)
                            {
                                await offlineService.DeleteEntryAsync(localEntry);
                            }
                            else
                            {
                                if (deleteFromServerWarning)
                                {
                                    throw new ServerDataNotFoundSyncException();
                                }
                                else
                                {
                                    await offlineService.DeleteEntryAsync(localEntry);
                                }
                            }
                        }
                        return null;
                    }
                }
                else
                {
                    return localEntry;
                }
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
        /// Compares only the user-editable fields and the mark positions. Other properties, such as
        /// timestamps or attachments, do not count as a difference.
        /// </summary>
        private bool CompareEntryFields(OtherEntry localEntry, OtherEntry serverEntry)
        {
            return ((serverEntry.Description == localEntry.Description) &&
                    (serverEntry.Specification == localEntry.Specification) &&
                    (serverEntry.CategoryId == localEntry.CategoryId) &&
                    (serverEntry.Contractor == localEntry.Contractor) &&
                    (serverEntry.DrawingId == localEntry.DrawingId) &&
                    !IsMarksChanged(localEntry, serverEntry));
        }

        /// <summary>
        /// Marks are compared by position in the list, using Left and Top only. Example:
        /// [(1,2),(3,4)] against [(3,4),(1,2)] counts as changed even though both hold the same
        /// points.
        /// </summary>
        private bool IsMarksChanged(OtherEntry localEntry, OtherEntry serverEntry)
        {
            bool result = false;
            // A different count settles it before indexing, so the loop below never reads past the
            // shorter list.
            if (localEntry.Marks.Count != serverEntry.Marks.Count)
            {
                result = true;
            }
            else
            {
                for (int i = 0; i < localEntry.Marks.Count; i++)
                {
                    if ((localEntry.Marks[i].Left != serverEntry.Marks[i].Left) ||
                        (localEntry.Marks[i].Top != serverEntry.Marks[i].Top))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both filters are passed straight to the offline store, which decides what a null section
        /// or date means.
        /// </summary>
        public async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await offlineService.GetChangedEntriesIds(section, date);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            return await offlineService.GetLocalChangedSections();
        }

        /// <summary>
        /// Syncs pending local entries of a section and returns one result per entry that was
        /// attempted. When offline, an empty list is returned without touching the store.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var res = new List<RecordSyncResultInfo>();
            Day serverDay = null;

            if (ConnectivityService.IsConnected())
            {
                List<int> entriesIds;
                // Without an entryId, every pending id for the section and optional date is
                // synced. With one, only that id is synced.
                if (!entryId.HasValue)
                {
                    entriesIds = await offlineService.GetChangedEntriesIds(section, date);
                }
                else
                {
                    entriesIds = new List<int> { entryId.Value };
                }
                int count = 0;
                // Ids are handled from highest to lowest. Example: pending ids 3, -2 and 7 are
                // synced in the order 7, 3, -2.
                foreach (int id in entriesIds.OrderByDescending(_ => _))
                {
                    var syncEntryResult = new RecordSyncResultInfo { Id = id, Section = section };
                    OtherEntry localEntry = null;
                    int deleteResidualFlag = 0;
                    try
                    {
                        localEntry = await offlineService.GetEntryAsync(id);

                        if (callBackMessageAction != null)
                        {
                            // Progress uses integer division over the ids handled so far. Example:
                            // 3 of 8 done gives 100*3/8 = 37.
                            callBackMessageAction.Invoke(DailyLogSyncServiceAction.SyncLocalEntryChages, new SyncServiceActionTextValueObject
                            {
                                Value = 100 * count / entriesIds.Count,
                                Text = localEntry.Description
                            });
                        }

                        syncEntryResult.LocalEditState = localEntry.EditState;
                        // Without a date filter, the entry's own header is loaded for its date and
                        // attached to the entry, so later calls that need the header have it.
                        if (date.HasValue)
                        {
                            syncEntryResult.Date = date.Value;
                        }
                        else
                        {
                            OtherHeader otherHeader = await offlineService.GetHeaderAsync(localEntry.OtherHeaderId);
                            localEntry.Header = otherHeader;
                            syncEntryResult.Date = otherHeader.Date;
                        }

                        // The server day is cached between iterations and fetched again only when
                        // the date changes. Entries on the same date in a row share one request.
                        if ((serverDay == null) || serverDay.Date != syncEntryResult.Date)
                        {
                            // The fetch covers a single day, from and to the same date, and the
                            // first result is used.
                            List<Day> serverDays = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id, syncEntryResult.Date, syncEntryResult.Date);
                            serverDay = serverDays.FirstOrDefault();
                        }

                        // On a locked day without the temporary-lock flag, a pending local delete
                        // is simply dropped locally. The continue skips recording a result for it
                        // and leaves count unchanged.
                        if (serverDay.IsLocked && localEntry.EditState == EditState.Deleted && (serverDay.LockInfo.Lock & Lock.TemporaryLock) <= 0)
                        {
                            await DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                            continue;
                        }
                        else
                        {
                            // Day conditions are checked in a fixed order: non-working, then
                            // permanent, temporary and user lock. The first match becomes the
                            // entry's error, and the entry is synced only if none apply.
                            if (serverDay.NonWorkingDay)
                            {
                                syncEntryResult.ErrorType = SyncErrorType.DayNonWorking;
                            }
                            else
                            {
                                if ((serverDay.LockInfo.Lock & Lock.PernamentLock) > 0)
                                {
                                    syncEntryResult.ErrorType = SyncErrorType.DayPermanentLock;
                                }
                                else
                                {
                                    if ((serverDay.LockInfo.Lock & Lock.TemporaryLock) > 0)
                                    {
                                        syncEntryResult.ErrorType = SyncErrorType.DayTemporaryLock;
                                    }
                                    else
                                    {
                                        if ((serverDay.LockInfo.Lock & Lock.UserLock) > 0)
                                        {
                                            syncEntryResult.ErrorType = SyncErrorType.DayUserLock;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The sync is run for its effect only; its returned
                                                // entry is not used.
                                                await SyncLocalEntry(localEntry.Id, section, syncEntryResult.Date);
                                            }
                                            catch (ServerDataNotFoundSyncException)
                                            {
                                                syncEntryResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                                            }
                                        }
                                    }
                                }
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
                        deleteResidualFlag = 1;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is recorded as Other and reported through the
                        // callback. The loop then moves on to the next entry.
                        syncEntryResult.ErrorType = SyncErrorType.Other;
                        if (callBackMessageAction != null)
                        {
                            callBackMessageAction.Invoke(DailyLogSyncServiceAction.SyncLocalEntryChagesException, new SyncServiceActionTextValueObject
                            {
                                Text = ex.Message
                            });
                        }
                    }
                    // The residual local row is removed only when the entry was actually loaded
                    // before the failure.
                    if (deleteResidualFlag == 1 && localEntry != null)
                    {
                        await DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                    }
                    res.Add(syncEntryResult);
                    count += 1;
                    localEntry = null;
                }
                return res;
            }
            else return res;
        }

        /// <summary>
        /// Clears a day's local data. It passes true and no entry list, unlike the header download,
        /// which passes false and the server's entries.
        /// </summary>
        public async Task DeleteLocalDayDataAsync(Section section, DateTime date)
        {
            await offlineService.DeleteDayDataAsync(date, section, true, null);
        }

        public async Task<List<string>> GetOtherEntrySpecificationsAsync(Section section, string specification)
        {
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            return await serverApiService.GetOtherEntrySpecificationsAsync(section, specification);
        }

        /// <summary>
        /// Unlike the other server-only calls, this returns empty specification and partner lists
        /// when offline instead of throwing, so callers can always bind to a result.
        /// </summary>
        public async Task<OtherEntryLookupsModel> GetLookupsAsync(Section section)
        {
            if (!ConnectivityService.IsConnected())
            {
                return new OtherEntryLookupsModel
                {
                    Specifications = new List<string>(),
                    Partners = new List<string>(),
                };
            }
            return await serverApiService.GetLookupsAsync(section);
        }
    }
}
