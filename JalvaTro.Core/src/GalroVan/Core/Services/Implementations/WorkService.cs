/*
 * Routes reads and writes of work-diary headers and entries either to a server API or to an
 * offline store. A RequiredDataSource mode and the current connectivity decide which one is used.
 * Server results are usually written back into the offline store, so the local copy follows the
 * server. Entries changed offline carry an EditState (New, Changed, Deleted), and the sync methods
 * push them to the server later. During sync, UpdatedAt timestamps and a field comparison decide
 * whether to overwrite, skip or report a conflict. SyncLocalEntriesIfConnected runs SyncLocalEntry
 * for each changed entry and collects a result per entry.
 */
using System;
using GalroVan.Core.Classes;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Data.Classes;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Data;
using GalroVan.Core.Services.SyncServiceImplementations;
using JalvaTro.Core.Services.SyncServiceImplementations;
using System.Collections.Generic;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Work;

namespace GalroVan.Core.Services.Implementations
{
	/// <summary>
	/// Implements both the work-entry service and the sync-data service, so the same instance
	/// serves the UI reads and writes and the background sync loop.
	/// </summary>
	public class WorkService : IWorkService, IMyDataService
	{
		/// <summary>
		/// Remote endpoints for headers, entries and lookups.
		/// </summary>
		readonly IWorkApiService serverApiService;
		/// <summary>
		/// Local store; it holds entries with their EditState and the timestamp of the last sync.
		/// </summary>
		readonly IWorkOfflineService offlineService;
		/// <summary>
		/// Used only to load the server's day record, whose lock and non-working flags decide
		/// whether an entry may be synced.
		/// </summary>
		IDiaryApiService diaryApiService;
		readonly IEntryAttachmentService attachmentDataService;

		/// <summary>
		/// Checked at the start of most server-bound paths; Server mode throws
		/// NotConnectedException when it reports no connection.
		/// </summary>
		JalvaTro.Core.ApiService.ConnectivityService ConnectivityService;

		public WorkService(IWorkApiService workApiService, IWorkOfflineService workOfflineService, JalvaTro.Core.ApiService.ConnectivityService connectivityService, IDiaryApiService diaryApiService, IEntryAttachmentService attachmentDataService)
		{
			serverApiService = workApiService;
			offlineService = workOfflineService;
			this.diaryApiService = diaryApiService;
			this.attachmentDataService = attachmentDataService;
			ConnectivityService = connectivityService;
		}
		
		/// <summary>
		/// In Server mode, and in ServerFirst mode while online, the fetched header replaces the
		/// local day data for that section before it is returned. LocalFirst falls back to the
		/// server when the local read throws any exception, and in that case nothing is cached.
		/// Local mode never touches the network.
		/// </summary>
		public async Task<WorkHeader> GetWorkHeaderAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
		{
			WorkHeader res = null;
			switch (requiredServerData)
			{
				case RequiredDataSource.Server:
					if ((ConnectivityService.IsConnected()==false)) throw new NotConnectedException();
					res = await serverApiService.GetWorksAsync(section, date);
					// The local day data is cleared first, with the fetched entries passed along,
					// and only then are the header and its entries stored, so the offline copy is
					// rebuilt from the server response.
					await offlineService.DeleteDayDataAsync(date, section, false, res.WorkEntries.ToList());
					await offlineService.StoreHeaderAsync(res);
					await offlineService.StoreHeaderEntriesAsync(res);
					break;

				case RequiredDataSource.Local:
					res = await offlineService.GetHeaderAsync(section, date);
					break;

				case RequiredDataSource.LocalFirst:
					try
					{
						res = await offlineService.GetHeaderAsync(section, date);
					}
					catch
					{
						// Any exception from the local read lands here, including a missing local
						// header, and the server result is returned without being stored locally.
						res = await serverApiService.GetWorksAsync(section, date);
					}
					break;

				case RequiredDataSource.ServerFirst:
					if (ConnectivityService.IsConnected())
					{
						res = await serverApiService.GetWorksAsync(section, date);
						await offlineService.DeleteDayDataAsync(date, section, false, res.WorkEntries.ToList());
						await offlineService.StoreHeaderAsync(res);
						await offlineService.StoreHeaderEntriesAsync(res);
					}
					else
					{
						res = await offlineService.GetHeaderAsync(section, date);
					}
					break;
			}
			return res;
		}

		/// <summary>
		/// Unlike GetWorkHeaderAsync, no branch here writes the fetched entry into the offline
		/// store; the caller gets the server or local copy as is.
		/// </summary>
		public async Task<WorkEntry> GetEntryAsync(WorkEntry entry, Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
		{
			WorkEntry res = null;
			switch (requiredServerData)
			{
				case RequiredDataSource.Server:
					if ((ConnectivityService.IsConnected() == false)) throw new NotConnectedException();
					res = await serverApiService.GetEntryAsync(entry, section, date);
					break;

				case RequiredDataSource.Local:
					res = await offlineService.GetEntryAsync(entry);
					break;

				case RequiredDataSource.LocalFirst:
					try
					{
						res = await offlineService.GetEntryAsync(entry);
					}
					catch
					{
						res = await serverApiService.GetEntryAsync(entry, section, date);
					}
					break;

				case RequiredDataSource.ServerFirst:
					if (ConnectivityService.IsConnected())
					{
						res = await serverApiService.GetEntryAsync(entry, section, date);
					}
					else
					{
						res = await offlineService.GetEntryAsync(entry);
					}
					break;
			}
			return res;
		}

		/// <summary>
		/// The entry is marked New before any branch runs, so a copy stored offline is later picked
		/// up by SyncLocalEntry as a creation. When the server accepts it, the server-assigned id
		/// replaces any negative local id, and the entry returned is a fresh copy read back from
		/// the server.
		/// </summary>
		public async Task<WorkEntry> CreateEntryAsync(Section section, DateTime date, WorkEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool requireClientTimeForOffline = false)
		{
			entry.EditState = EditState.New;
			switch (requiredServerData)
			{
				case RequiredDataSource.Server:
					if ((ConnectivityService.IsConnected() == false)) throw new NotConnectedException();
					// The server returns the new id, but the entry must still be re-read because
					// the caller gets the server's full version, including UpdatedAt.
					int id = await serverApiService.PostCreateEntryAsync(section, date, entry);
					entry.EditState = EditState.Unchanged;
					// A negative id marks a record that so far exists only locally. It is deleted
					// from the offline store under that old id before the id is replaced. Example:
					// local id -3 and server id 57 mean record -3 is removed and the entry becomes
					// 57.
					if (entry.Id < 0)
						await this.DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
					entry.Id = id;
					entry = await serverApiService.GetEntryAsync(entry, section, date);
					// Recording UpdatedAt as the last sync time lets SyncLocalEntry later tell
					// server-side edits (UpdatedAt newer than this) apart from local ones.
					entry.LastLocalSyncDateTime = entry.UpdatedAt;
					await offlineService.StoreEntryAsync(entry);
					break;

				case RequiredDataSource.Local:
					// When the caller requires client time, an entry without a Location cannot be
					// stored offline.
					if (requireClientTimeForOffline && entry.Location == null) throw new RequireClientTimeForOfflineException();
					await offlineService.StoreEntryAsync(entry);
					break;

				case RequiredDataSource.LocalFirst:
					try
					{
						// This exception is raised inside the try, so the catch below handles it,
						// and a missing Location sends the entry down the server path instead of
						// failing.
						if (requireClientTimeForOffline && entry.Location == null) throw new RequireClientTimeForOfflineException();
						await offlineService.StoreEntryAsync(entry);
					}
					catch
					{
						id = await serverApiService.PostCreateEntryAsync(section, date, entry);
						entry.EditState = EditState.Unchanged;
						if (entry.Id < 0)
							await this.DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
						entry.Id = id;
						entry = await serverApiService.GetEntryAsync(entry, section, date);
						// Here the sync timestamp is passed to StoreEntryAsync as a separate
						// argument instead of being set on the entry first, as the Server branch
						// does.
						await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
					}
					break;

				case RequiredDataSource.ServerFirst:
					if (ConnectivityService.IsConnected())
					{
						id = await serverApiService.PostCreateEntryAsync(section, date, entry);
						entry.EditState = EditState.Unchanged;
						if (entry.Id < 0)
							await this.DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
						entry.Id = id;
						entry = await serverApiService.GetEntryAsync(entry, section, date);
						await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
					}
					else
					{
						if (requireClientTimeForOffline && entry.Location == null) throw new RequireClientTimeForOfflineException();
						await offlineService.StoreEntryAsync(entry);
					}
					break;
			}
			return entry;
		}

		/// <summary>
		/// Entries still marked New stay New, so the server paths post them as creations instead of
		/// sending an update for an id the server does not know. Local and LocalFirst store the
		/// change offline only, and a later sync picks it up.
		/// </summary>
		public async Task<WorkEntry> UpdateEntryAsync(Section section, DateTime date, WorkEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false)
		{
			if (entry.EditState != EditState.New)
				entry.EditState = EditState.Changed;
			switch (requiredServerData)
			{
				case RequiredDataSource.Server:
					if ((ConnectivityService.IsConnected() == false)) throw new NotConnectedException();
					if (entry.EditState == EditState.New)
					{
						int id = await serverApiService.PostCreateEntryAsync(section, date, entry);
						entry.EditState = EditState.Unchanged;
						if (entry.Id < 0)
							await this.DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
						entry.Id = id;
					}
					else
						await serverApiService.PutUpdateEntryAsync(section, date, entry);
					entry = await serverApiService.GetEntryAsync(entry, section, date);
					entry.EditState = EditState.Unchanged;
					// With disableServerChangesToLocal set, the offline copy is left as it was,
					// still carrying its earlier EditState, and only the returned entry reflects
					// the server.
					if (!disableServerChangesToLocal)
						await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
					break;

				case RequiredDataSource.Local:
					await offlineService.StoreEntryAsync(entry);
					break;

				case RequiredDataSource.LocalFirst:
					// LocalFirst has no server fallback here: the store result is final and any
					// exception reaches the caller.
					await offlineService.StoreEntryAsync(entry);
					break;

				case RequiredDataSource.ServerFirst:
					if (ConnectivityService.IsConnected())
					{
						if (entry.EditState == EditState.New)
						{
							int id = await serverApiService.PostCreateEntryAsync(section, date, entry);
							entry.EditState = EditState.Unchanged;
							if (entry.Id < 0)
								await this.DeleteEntryAsync(section, date, entry, RequiredDataSource.Local);
							entry.Id = id;
						}
						else
							await serverApiService.PutUpdateEntryAsync(section, date, entry);
						entry = await serverApiService.GetEntryAsync(entry, section, date);
						entry.EditState = EditState.Unchanged;
						if (!disableServerChangesToLocal)
							await offlineService.StoreEntryAsync(entry, entry.UpdatedAt);
					}
					else
					{
						await offlineService.StoreEntryAsync(entry);
					}
					break;
			}
			return entry;
		}

		/// <summary>
		/// A server delete is always followed by removal of the local record. The offline-only
		/// paths (LocalFirst, and ServerFirst when disconnected) call SyncDeleteEntryAsync instead
		/// of removing the record outright; SyncLocalEntry later handles local entries whose
		/// EditState is Deleted.
		/// </summary>
		public async Task DeleteEntryAsync(Section section, DateTime date, WorkEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
		{
			switch (requiredServerData)
			{
				case RequiredDataSource.Server:
					if ((ConnectivityService.IsConnected() == false)) throw new NotConnectedException();
					await serverApiService.DeleteEntryAsync(section, date, entry);
					await offlineService.DeleteEntryAsync(entry, true);
					break;

				case RequiredDataSource.Local:
					await offlineService.DeleteEntryAsync(entry, true);
					break;

				case RequiredDataSource.LocalFirst:
					try
					{
						await offlineService.SyncDeleteEntryAsync(entry);
					}
					catch
					{
						// Reached only when the local sync-delete throws; the server delete then
						// runs first and the local removal second.
						await serverApiService.DeleteEntryAsync(section, date, entry);
						await offlineService.DeleteEntryAsync(entry, true);
					}
					break;

				case RequiredDataSource.ServerFirst:
					if (ConnectivityService.IsConnected())
					{
						await serverApiService.DeleteEntryAsync(section, date, entry);
						await offlineService.DeleteEntryAsync(entry, true);
					}
					else
					{
						await offlineService.SyncDeleteEntryAsync(entry);
					}
					break;
			}
		}
		
		/// <summary>
		/// Has no offline path: without a connection the description is not saved, and
		/// NotConnectedException is thrown.
		/// </summary>
		public async Task SaveHeaderDescriptionAsync(Section section, DateTime date, string description)
		{
			if ((ConnectivityService.IsConnected() == false)) throw new NotConnectedException();
			await serverApiService.PostHeaderDescriptionAsync(section, date, description);
		}

        /// <summary>
        /// Pushes one local entry to the server and returns the entry that now represents it. That
        /// is null when it is gone from both sides, and the unchanged local entry when there is
        /// nothing to sync or no local record. Connection failures from the API layer are rethrown
        /// as the sync-specific exception types.
        /// </summary>
        public async Task<WorkEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true)
        {
            try
            {
                if (!ConnectivityService.IsConnected()) throw new NotConnectedSyncException();
                WorkEntry localEntry;
                try
                {
                    localEntry = await offlineService.GetEntryAsync(entryId);
                }
                catch (NotFoundOfflineException ex)
                {
                    // A missing local record is not an error here: the method falls through and
                    // returns null.
                    localEntry = null;
                }

                if (localEntry != null && localEntry.EditState != EditState.Unchanged)
                {
                    if (!ConnectivityService.IsConnected()) throw new NotConnectedException();
                    if (localEntry.EditState == EditState.New)
                    {
                        // CreateEntryAsync sets the server id on localEntry itself, so the
                        // attachments and the re-read below address the new server record.
                        // Attachments are uploaded after creation because they need that server
                        // id.
                        var entry = await this.CreateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                        //###################################################################
                        //################## SYNK ATATACHMENT FILES #########################
                        //###################################################################
                        if (localEntry.Attachments != null)
                        {
                            bool success = await attachmentDataService.SyncAttachmentsToServer(localEntry.Attachments, entry.Id, section);
                            entry = await this.GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);
                        }
                        return entry;
                    }
                    else
                    {
                        //######################### Завантажуємо дані запису з серверу, для порівняння important fields ##################################
                        try
                        {
                            var serverEntry = await this.GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);

                            // The one-second margin absorbs timestamp rounding. Example: last sync
                            // 10:00:00 and server UpdatedAt 10:00:00.8 count as unchanged on the
                            // server, while 10:00:02 counts as a server-side edit and takes this
                            // branch.
                            if (localEntry.LastLocalSyncDateTime.HasValue && localEntry.LastLocalSyncDateTime.Value.AddSeconds(1) < serverEntry.UpdatedAt)
                            {
                                if (localEntry.Attachments != null)
                                {
                                    // Attachments are uploaded before the conflict check below, so
                                    // they reach the server even when that check then throws.
                                    bool success = await attachmentDataService.SyncAttachmentsToServer(localEntry.Attachments, serverEntry.Id, section);
                                }

                                // The server edited the record since the last sync. Differing
                                // compared fields, or a pending local delete, mean a real
                                // conflict, which is reported to the caller rather than
                                // overwriting either side.
                                if (this.CompareEntryFields(localEntry, serverEntry) == false || localEntry.EditState == EditState.Deleted)
                                {
                                    throw new ServerDataChangedSyncException();
                                }

                                // Re-read after the attachment upload so that the stored copy and
                                // its UpdatedAt include those changes.
                                serverEntry = await this.GetEntryAsync(localEntry, section, date, RequiredDataSource.Server);

                                await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                                return serverEntry;
                            }
                            else if (localEntry.EditState == EditState.Changed)
                            {
                                try
                                {
                                    if (localEntry.Header == null)
                                        localEntry.Header = new WorkHeader() { Date = date };

                                    if (localEntry.Attachments != null)
                                    {
                                        bool success = await attachmentDataService.SyncAttachmentsToServer(localEntry.Attachments, serverEntry.Id, section);
                                    }

                                    // Only the compared fields decide whether an update is sent.
                                    // If they already match, no PUT is made and the server copy is
                                    // stored locally, which marks the entry as synced.
                                    if (!this.CompareEntryFields(localEntry, serverEntry))
                                    {
                                        var result = await this.UpdateEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                        return result;
                                    }

                                    await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);

                                    return serverEntry;
                                }
                                catch (JalvaTro.Core.ApiService.InternalServerErrorException ex)
                                {
                                    // Server errors during a delta update are mapped to
                                    // sync-specific exception types so the sync loop can tell them
                                    // apart from conflicts.
                                    throw new DeltaSyncLocalChangesExceptionServerError();
                                }
                                catch (JalvaTro.Core.ApiService.InvalidRequestException ex)
                                {
                                    throw new DeltaSyncLocalChangesExceptionInvalidRequest();
                                }
                            }
                            else if (localEntry.EditState == EditState.Deleted)
                            {
                                if (localEntry.Header == null)
                                    localEntry.Header = new WorkHeader() { Date = date };

                                // Deletes on the server and then locally. The server copy read
                                // before the delete is still returned below.
                                await this.DeleteEntryAsync(section, date, localEntry, RequiredDataSource.Server);
                                localEntry = null;
                            }
                            return serverEntry;
                        }
                        catch (JalvaTro.Core.ApiService.NotFoundException ex) //entry not found on server
                        {
                            // The server no longer has the entry. A pending local delete then just
                            // finishes locally. Otherwise the caller either gets a warning
                            // exception or the local copy is discarded silently, depending on
                            // deleteFromServerWarning.
                            if (localEntry.EditState == EditState.Deleted)
                                await offlineService.DeleteEntryAsync(localEntry, true);
                            else
                            {
                                if (deleteFromServerWarning)
                                    throw new ServerDataNotFoundSyncException();
                                else
                                    await offlineService.DeleteEntryAsync(localEntry, true);
                            }
                            return null;
                        }
                        //##################################################################################################################
                    }
                }
                return localEntry;
            }

            catch (JalvaTro.Core.ApiService.NotConnectedException)
            {
                throw new NotConnectedSyncException();
            }
            catch (JalvaTro.Core.ApiService.NotResponseException ex)
            {
                throw new NotResponseSyncException();
            }
        }

        /// <summary>
        /// Returns true when Description, Quantity, Unit, Contractor and DrawingId are equal by ==
        /// and the marks match. Other fields are not compared, so a difference only there counts as
        /// equal.
        /// </summary>
        bool CompareEntryFields(WorkEntry localEntry, WorkEntry serverEntry)
        {
            if (serverEntry.Description == localEntry.Description
               && serverEntry.Quantity == localEntry.Quantity
               && serverEntry.Unit == localEntry.Unit
               && serverEntry.Contractor == localEntry.Contractor
               && serverEntry.DrawingId == localEntry.DrawingId
               && !IsMarksChanged(localEntry, serverEntry))
                return true;
            return false;
        }

        /// <summary>
        /// Marks are compared by position, so the same marks in another order count as changed.
        /// Example: local [(1,2),(3,4)] against server [(3,4),(1,2)] gives true at index 0.
        /// </summary>
        bool IsMarksChanged(WorkEntry localEntry, WorkEntry serverEntry)
        {
            bool isMarksChanged = false;
            if (localEntry.Marks.Count != serverEntry.Marks.Count)
                isMarksChanged = true;
            else
            {
                for (int i = 0; i < localEntry.Marks.Count; i++)
                {
                    if (localEntry.Marks[i].Left != serverEntry.Marks[i].Left || localEntry.Marks[i].Top != serverEntry.Marks[i].Top)
                    {
                        isMarksChanged = true;
                        break;
                    }
                }
            }
            return isMarksChanged;
        }

        /// <summary>
        /// A null section or date is handed to the offline store as is.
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
        /// Returns an empty list when offline. Otherwise it syncs either the given entry or every
        /// locally changed entry for the section and date, and gives back one result per entry that
        /// was not skipped. A failure on one entry is recorded in its result and the loop moves on
        /// to the next entry.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            List<RecordSyncResultInfo> res = new List<RecordSyncResultInfo>();
            if ((ConnectivityService.IsConnected()))
            {
                List<int> entriesIds;
                if (!entryId.HasValue)
                    entriesIds = await offlineService.GetChangedEntriesIds(section, date);
                else
                    entriesIds = new List<int>() { entryId.Value };
                int count = 0;
                Day serverDay = null;
                // Descending order handles server ids before negative local-only ids. Example: 12,
                // 5, -1, -2.
                foreach (var id in entriesIds.OrderByDescending(o => o))
                {
                    RecordSyncResultInfo syncEntryResult = new RecordSyncResultInfo()
                    {
                        Id = id,
                        Section = section
                    };
                    WorkEntry localEntry = null;
                    bool entryNotFoundOnServer = false;
                    try
                    {

                        localEntry = await offlineService.GetEntryAsync(id);
                        // Progress uses integer division over the entries done so far. Example: 3
                        // of 8 done gives 37.
                        if (callBackMessageAction != null)
                            callBackMessageAction(DailyLogSyncServiceAction.SyncLocalEntryChages, new SyncServiceActionTextValueObject
                            {
                                Value = 100 * count / entriesIds.Count,
                                Text = localEntry.Description
                            });

                        syncEntryResult.LocalEditState = localEntry.EditState;
                        if (date.HasValue)
                            syncEntryResult.Date = date.Value;
                        else
                        {
                            // Without a date argument, the date comes from the entry's local
                            // header. The header is also attached to the entry, and SyncLocalEntry
                            // relies on it when it builds a missing header.
                            var header = await offlineService.GetHeaderAsync(localEntry.WorkHeaderId);
                            localEntry.Header = header;
                            syncEntryResult.Date = header.Date;
                        }
                        // The server day is cached across iterations and re-fetched only when the
                        // entry's date differs from the cached one.
                        if (serverDay == null || serverDay.Date != syncEntryResult.Date)
                        {
                            var serverDayData = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id, syncEntryResult.Date, syncEntryResult.Date);
                            serverDay = serverDayData.FirstOrDefault();
                        }
                        // On a locked day that has no temporary-lock bit, a pending local delete
                        // is dropped locally. The continue skips res.Add and count++, so this
                        // entry gets no result and does not advance the progress value.
                        if (serverDay.IsLocked && localEntry.EditState == EditState.Deleted && (serverDay.LockInfo.Lock & Lock.TemporaryLock) <= 0)
                        {
                            await this.DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);
                            continue;
                        }
                        // Checks run in a fixed order: non-working, permanent lock, temporary
                        // lock, user lock. The first one that matches becomes the error, and the
                        // entry stays unsynced locally.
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
                                // Passing true makes a server-side deletion come back as
                                // ServerDataNotFoundSyncException, which is recorded as
                                // ServerEntryDeleted rather than dropping the local copy silently.
                                await SyncLocalEntry(localEntry.Id, section, syncEntryResult.Date, true);
                            }
                            catch (ServerDataNotFoundSyncException ex)
                            {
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
                    catch (JalvaTro.Core.ApiService.NotFoundException ex)
                    {
                        // A NotFoundException that reaches this level sets a flag. The local copy
                        // is then removed after the catch blocks finish, not inside one.
                        entryNotFoundOnServer = true;  //entry not found still deleting
                    }
                    catch (System.Exception ex)
                    {
                        // Any other failure is recorded as Other, and its message goes to the
                        // callback. The loop then continues with the next id.
                        syncEntryResult.ErrorType = SyncErrorType.Other;
                        if (callBackMessageAction != null)
                            callBackMessageAction(DailyLogSyncServiceAction.SyncLocalEntryChagesException, new SyncServiceActionTextValueObject
                            {
                                Text = ex.Message
                            });
                    }

                    if (entryNotFoundOnServer && localEntry != null) //entry not found still deleting
                        await this.DeleteEntryAsync(section, syncEntryResult.Date, localEntry, RequiredDataSource.Local);

                    res.Add(syncEntryResult);
                    count++;

                    localEntry = null;
                }
                return res;
            }
            return res;
        }

        /// <summary>
        /// Removes the offline day data for the section by calling DeleteDayDataAsync with only the
        /// date and section.
        /// </summary>
        public async Task DeleteLocalDayDataAsync(Section section, DateTime date, bool withAttachments = true)
        {
            await offlineService.DeleteDayDataAsync(date, section);
        }

        /// <summary>
        /// Offline, callers get empty unit and partner lists instead of an exception.
        /// </summary>
        public async Task<WorkEntryLookupsModel> GetLookupsAsync(Section section)
        {
            if ((ConnectivityService.IsConnected() == false))
                return new WorkEntryLookupsModel() { Units = new List<string>(), Partners = new List<string>() };
            return await serverApiService.GetLookupsAsync(section);
        }

        /// <summary>
        /// Online, the server answers; offline, the same query runs against the local store.
        /// </summary>
        public async Task<List<string>> GetWorkEntryUnitsAsync(Section section, string unit, bool allRecords = false)
        {
            if ((ConnectivityService.IsConnected() == false))
                return await offlineService.GetWorkEntryUnitsAsync(section, unit, allRecords);
            return await serverApiService.GetWorkEntryUnitsAsync(section, unit, allRecords);
        }
    }
}
