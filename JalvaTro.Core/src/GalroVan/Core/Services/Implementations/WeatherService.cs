/*
 * Keeps a section's daily weather header in step between the remote API and a local offline store.
 * Reads and deletes follow a RequiredDataSource policy chosen on each call. Creates and updates go
 * to the server when connected; otherwise they are saved locally and marked EditState.Changed.
 * SyncLocalHeaderIfConnected later takes local headers, uses the diary API to check whether the
 * server day is non-working or locked, merges description and entries into the server's header and
 * pushes it back. It then drops the local day data and reloads it from the server. The injected
 * services are the only shared state.
 */
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class WeatherService : IWeatherService, IMyDataService
    {
        #region Constructors

        public WeatherService(IWeatherApiService weatherApiService,
                              IWeatherOfflineService weatherOfflineService,
                              JalvaTro.Core.ApiService.ConnectivityService connectivityService,
                              IDiaryApiService diaryApiService)
        {
            serverApiService = weatherApiService;
            offlineService = weatherOfflineService;
            ConnectivityService = connectivityService;
            this.diaryApiService = diaryApiService;
        }

        #endregion Constructors

        #region Properties

        private readonly IWeatherApiService serverApiService;
        private readonly IWeatherOfflineService offlineService;
        private IDiaryApiService diaryApiService;
        private JalvaTro.Core.ApiService.ConnectivityService ConnectivityService;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Offline, the header is flagged Changed, which IsLocalHeaderChanged reads as a pending
        /// local change, and the int the store returns is passed back. Online, the API's int result
        /// is returned and nothing is stored locally.
        /// </summary>
        public async Task<int> CreateWeatherHeader(Section section, DateTime date, WeatherHeader header)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                header.EditState = EditState.Changed;
                return await offlineService.StoreWeatherAsync(header);
            }
            else
            {
                return await serverApiService.PostCreateWeatherAsync(section, date, header);
            }
        }

        /// <summary>
        /// Removes the local day data for the section and date. The sync pass calls it just before
        /// re-reading that day from the server.
        /// </summary>
        public async Task DeleteLocalDayDataAsync(Section section, DateTime date)
        {
            await offlineService.DeleteDayDataAsync(date, section);
        }

        /// <summary>
        /// The server is addressed by section and date, while the store deletes the given header
        /// object. Always returns true, so failures surface only as exceptions. LocalFirst calls
        /// the API only when the local delete throws, and ServerFirst deletes locally in both
        /// branches.
        /// </summary>
        public async Task<bool> DeleteWeatherHeader(WeatherHeader weatherHeader,
                                                    Section section,
                                                    DateTime date,
                                                    RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    await serverApiService.DeleteWeatherAsync(section, date);
                    await offlineService.DeleteWeatherAsync(weatherHeader);
                    break;

                case RequiredDataSource.Local:
                    await offlineService.DeleteWeatherAsync(weatherHeader);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        await offlineService.DeleteWeatherAsync(weatherHeader);
                    }
                    catch
                    {
                        await serverApiService.DeleteWeatherAsync(section, date);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    if (ConnectivityService.IsConnected(false))
                    {
                        await serverApiService.DeleteWeatherAsync(section, date);
                        await offlineService.DeleteWeatherAsync(weatherHeader);
                    }
                    else
                    {
                        await offlineService.DeleteWeatherAsync(weatherHeader);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Defaults to ServerFirst. Server reads are written to the store, except the LocalFirst
        /// fallback, which returns the API header without storing it. An enum value that matches no
        /// case returns null.
        /// </summary>
        public async Task<WeatherHeader> GetWeatherAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            WeatherHeader weatherHeader = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    weatherHeader = await serverApiService.GetWeatherAsync(section, date);
                    // The store call's return value is ignored; the header from the API is what is
                    // returned.
                    await offlineService.StoreWeatherAsync(weatherHeader);
                    break;

                case RequiredDataSource.Local:
                    weatherHeader = await offlineService.GetWeatherAsync(section, date);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        weatherHeader = await offlineService.GetWeatherAsync(section, date);
                    }
                    catch
                    {
                        weatherHeader = await serverApiService.GetWeatherAsync(section, date);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    if (ConnectivityService.IsConnected(false))
                    {
                        weatherHeader = await serverApiService.GetWeatherAsync(section, date);
                        await offlineService.StoreWeatherAsync(weatherHeader);
                    }
                    else
                    {
                        weatherHeader = await offlineService.GetWeatherAsync(section, date);
                    }
                    break;
            }

            return weatherHeader;
        }

        /// <summary>
        /// History is server-only: there is no store read or write, and offline calls throw
        /// NotConnectedException.
        /// </summary>
        public async Task<WeatherHeader> GetWeatherHistoryAsync(Section section, DateTime date)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                throw new NotConnectedException();
            }

            return await serverApiService.GetWeatherHistoryAsync(section, date);
        }

        /// <summary>
        /// Asks the server to import weather for the section and date. Nothing is returned or
        /// refreshed locally here.
        /// </summary>
        public async Task PostImportWeatherAsync(Section section, DateTime date)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                throw new NotConnectedException();
            }
            await serverApiService.PostImportWeatherAsync(section, date);
        }

        /// <summary>
        /// Mirrors CreateWeatherHeader: offline edits are flagged Changed and stored, and online
        /// edits go only to the API.
        /// </summary>
        public async Task UpdateWeatherHeader(Section section, DateTime date, WeatherHeader weatherHeader)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                weatherHeader.EditState = EditState.Changed;
                await offlineService.StoreWeatherAsync(weatherHeader);
            }
            else
            {
                await serverApiService.PutUpdateWeatherAsync(section, date, weatherHeader);
            }
        }

        #endregion Methods

        #region IBaseDataService

        public async Task<List<Section>> GetLocalChangedSections()
        {
            return await offlineService.GetLocalChangedSections();
        }

        /// <summary>
        /// A null section is passed as is to the store query.
        /// </summary>
        public async Task<List<WeatherHeader>> GetLocalChangedHeaders(Section section = null)
        {
            return await offlineService.GetChangedHeaders(section);
        }

        /// <summary>
        /// Returns one result per header examined, or an empty list when offline. With no date,
        /// every header the store returns as changed for the section is synced. With a date, only
        /// that day's local header is taken, whatever its edit state. Failures for a single header
        /// are recorded as ErrorType on its result instead of stopping the loop.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, DateTime? date,
            Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            List<RecordSyncResultInfo> res = new List<RecordSyncResultInfo>();
            // The server day is cached across iterations, so consecutive headers on the same date
            // fetch the day only once.
            Day serverDay = null;

            if (ConnectivityService.IsConnected(false))
            {
                List<WeatherHeader> changedHeaders = new List<WeatherHeader>();

                if (!date.HasValue)
                {
                    changedHeaders.AddRange(await offlineService.GetChangedHeaders(section));
                }
                else
                {
                    changedHeaders.Add(await offlineService.GetWeatherAsync(section, date.Value));
                }

                int count = 0;
                foreach (var header in changedHeaders)
                {
                    RecordSyncResultInfo syncResult = new RecordSyncResultInfo
                    {
                        Id = header.Id,
                        Section = section,
                        SyncRecordType = SyncRecordType.Header
                    };

                    // Progress is reported before each header is handled, and count rises only
                    // afterwards. With 4 headers the values are 0, 25, 50 and 75. Integer division
                    // truncates, so 1 of 3 gives 33. An empty list never enters the loop, so the
                    // division never sees zero.
                    callBackMessageAction?.Invoke(DailyLogSyncServiceAction.SyncLocalHeaderChages, new SyncServiceActionTextValueObject
                    {
                        Value = (100 * count / changedHeaders.Count),
                        Text = header.Date.ToString()
                    });

                    try
                    {
                        syncResult.LocalEditState = header.EditState;
                        syncResult.Date = header.Date;
                        // The day is fetched again only when the date differs from the cached one.
                        // The diary API is queried for a single-day range and the first day is
                        // taken.
                        if (serverDay == null || serverDay.Date != syncResult.Date)
                        {
                            var serverDays = await diaryApiService.GetDiaryDaysAsync(section.Diary.ProjectId, section.Diary.Id,
                                syncResult.Date, syncResult.Date);
                            serverDay = serverDays.FirstOrDefault();
                        }

                        // The day checks run in order, so a non-working day is reported as such
                        // even if it is also locked. Among locks, permanent is reported before
                        // temporary, and temporary before user.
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
                                bool createOnServer = false;

                                WeatherHeader serverHeader;
                                try
                                {
                                    // A NotFoundException here means the server has no header for
                                    // the day. That case is handled below by sending the local
                                    // header instead.
                                    serverHeader = await serverApiService.GetWeatherAsync(header.Section, header.Date);
                                    // Descriptions merge only when the local one is non-null and
                                    // differs. If the server's is null or a strict prefix of the
                                    // local one, the local text replaces it: server "Rain" and
                                    // local "Rain, later sun" gives "Rain, later sun". Otherwise
                                    // both are joined with a newline: server "Rain" and local
                                    // "Fog" gives "Rain\nFog".
                                    if (!string.Equals(header.Description, serverHeader.Description) && header.Description != null)
                                    {
                                        if (serverHeader.Description == null ||
                                            (header.Description.Length > serverHeader.Description.Length &&
                                            header.Description.Substring(0,
                                                serverHeader.Description.Length) == serverHeader.Description))
                                        {
                                            serverHeader.Description = header.Description;
                                        }
                                        else
                                        {
                                            serverHeader.Description = String.Format(
                                                "{0}\n{1}", serverHeader.Description, header.Description);
                                        }
                                    }
                                }
                                catch (NotFoundException)
                                {
                                    // The local header becomes the one to send, and IsAuthor is
                                    // set so the push below runs.
                                    serverHeader = header;
                                    serverHeader.IsAuthor = true;
                                    createOnServer = true;
                                }

                                // Only when IsAuthor is set is anything pushed. In either case the
                                // local day data is then replaced by the server's copy below.
                                if (serverHeader.IsAuthor)
                                {
                                    // A negative id marks a header never saved on the server: when the
                                    // server has none for the day, the local copy is dropped and the
                                    // header is created anew.
                                    if (header.Id < 0 && createOnServer)
                                    {
                                        await offlineService.DeleteWeatherAsync(header);
                                        // CreateWeatherHeader checks connectivity again and picks
                                        // the API or the store on its own.
                                        await CreateWeatherHeader(serverHeader.Section, serverHeader.Date, serverHeader);
                                    }
                                    else
                                    {
                                        // Entries are matched by Time. A local entry replaces the
                                        // server one when its UpdatedAt is the same or later, so
                                        // ties favour local: a server 10:00 entry updated at 12:05
                                        // and a local one updated at 12:10 keeps the local entry.
                                        // ToList iterates a snapshot because the loop removes from
                                        // and adds to the list.
                                        foreach (var entry in serverHeader.WeatherEntries.ToList())
                                        {
                                            var localEntry = header.WeatherEntries
                                                .Find(p => p.Time == entry.Time);
                                            if (localEntry != null && localEntry.UpdatedAt >= entry.UpdatedAt)
                                            {
                                                serverHeader.WeatherEntries.Remove(entry);
                                                serverHeader.WeatherEntries.Add(localEntry);
                                            }
                                        }

                                        foreach (var localOnlyEntry in header.WeatherEntries.ToList())
                                        {
                                            // Adds local entries with a negative id whose Time has
                                            // no entry in the merged list. Entries with a
                                            // non-negative id that the server lacks are not added.
                                            if (localOnlyEntry.Id < 0 && !serverHeader.WeatherEntries.Exists(p => p.Time == localOnlyEntry.Time))
                                            {
                                                serverHeader.WeatherEntries.Add(localOnlyEntry);
                                            }
                                        }

                                        // createOnServer is true only when the server had no
                                        // header for the day.
                                        if (createOnServer)
                                        {
                                            await CreateWeatherHeader(serverHeader.Section, serverHeader.Date, serverHeader);
                                        }
                                        else
                                        {
                                            await UpdateWeatherHeader(serverHeader.Section, serverHeader.Date, serverHeader);
                                        }
                                    }
                                }
                                // The local day is wiped and then reloaded through the Server path
                                // of GetWeatherAsync, which stores the fresh header. This order
                                // matters because the reload writes into the store that was just
                                // cleared.
                                await DeleteLocalDayDataAsync(serverHeader.Section, serverHeader.Date);
                                await GetWeatherAsync(serverHeader.Section, serverHeader.Date, RequiredDataSource.Server);
                            }
                            catch (ServerDataNotFoundSyncException)
                            {
                                // A ServerDataNotFoundSyncException from the merge, the push or
                                // the reload is recorded as a deleted server entry.
                                syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                            }
                        }
                    }
                    catch (ServerDataChangedSyncException)
                    {
                        // Exceptions from the day lookup or the checks land in these handlers.
                        // Anything not matched by the first two becomes SyncErrorType.Other.
                        syncResult.ErrorType = SyncErrorType.ServerEntryChanged;
                    }

                    catch (ServerDataNotFoundSyncException)
                    {
                        syncResult.ErrorType = SyncErrorType.ServerEntryDeleted;
                    }

                    catch (Exception)
                    {
                        syncResult.ErrorType = SyncErrorType.Other;
                    }
                    // Every header gets a result entry, including those that failed, so the list
                    // length equals the number of headers examined.
                    res.Add(syncResult);
                    count++;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns true only when a local header exists for the day and its EditState is not
        /// Unchanged. A NotFoundException counts as no change; any other error is reported to App
        /// Center Crashes and also yields false.
        /// </summary>
        public async Task<bool> IsLocalHeaderChanged(Section section, DateTime date)
        {
            var res = false;
            try
            {
                var localObject = await GetWeatherAsync(section, date, RequiredDataSource.Local);
                if (localObject != null)
                {
                    res = localObject.EditState != EditState.Unchanged;
                }
            }
            catch (NotFoundException) { }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return res;
        }
        #endregion IBaseDataService
    }
}
