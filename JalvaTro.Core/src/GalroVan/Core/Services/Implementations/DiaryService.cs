/*
 * Serves diary data by choosing, for each call, between the remote diary API and a local offline
 * store, with a shared connectivity check deciding which one is reachable. Reads take a
 * RequiredDataSource value. Server demands a connection and throws NotConnectedException without
 * one. Local reads only the store, LocalFirst falls back to the API when the local read throws,
 * and ServerFirst uses the API when connected and the store otherwise. Most server reads write
 * their result to the offline store, while uploads, locks, copies and weather alerts need a
 * connection. Notes edited offline are kept on a stored day, and SyncLocalDay later merges them
 * with the server's notes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Each network call goes through the API service and each local read or write goes through the
    /// offline service. The connectivity service decides between them.
    /// </summary>
    public class DiaryService : IDiaryService, IMyDataService
    {
        private readonly IDiaryApiService diaryApiService;
        private readonly IDiaryOfflineService diaryOfflineService;
        /// <summary>
        /// IsConnected is called again at every decision point and is never cached. The chosen
        /// source can therefore change between calls, or between steps of one call.
        /// </summary>
        private ConnectivityService ConnectivityService;

        public DiaryService(IDiaryApiService diaryApiService, IDiaryOfflineService diaryOfflineService, ConnectivityService connectivityService) 
        {
            this.diaryApiService = diaryApiService;
            ConnectivityService = connectivityService;
            this.diaryOfflineService = diaryOfflineService;
        }

        /// <summary>
        /// Downloads one day's diary document. It needs a connection and has no offline fallback.
        /// </summary>
        public async Task<Stream> DownloadDiaryDayAsync(
            Diary diary,
            DateTime date,
            bool forSigning,
            CancellationToken cancellationToken
        ) {
            // Checked before the API call, so offline callers get NotConnectedException without
            // the API being called at all.
            if (!ConnectivityService.IsConnected()) {
                throw new NotConnectedException();
            }

            var resultStream = await diaryApiService.DownloadDiaryDayAsync(diary, date, forSigning, cancellationToken);
            // Wraps the API result in a new MemoryStream that is handed to the caller, who then
            // owns it.
            return new MemoryStream(resultStream);
        }

        public async Task<List<AuthorizedPerson>> GetAuthorizedPeopleAsync(Diary diary, 
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst
        ) {
            // Stays null if requiredServerData matches none of the four cases, because the switch
            // has no default branch.
            List<AuthorizedPerson> result = null;


            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected()) {
                        throw new NotConnectedException();
                    }

                    result = await diaryApiService.GetAuthorizedPersonsAsync(diary);
                    // Pictures are loaded onto the fetched objects before storing. LocalFirst
                    // reuses a picture already cached offline and asks the API only for missing
                    // ones, so the stored list carries the pictures.
                    await GetAuthorizedPeoplePictures(result, RequiredDataSource.LocalFirst);
                    // The list returned by the store replaces the API list, so callers receive the
                    // store's result rather than the raw API one.
                    result = await diaryOfflineService.StoreAuthorizedPeopleAsync(result);
                    break;

                case RequiredDataSource.Local:
                    result = await diaryOfflineService.GetAuthorizedPeopleAsync(diary);
                    break;

                case RequiredDataSource.LocalFirst:
                    // Any exception from the local read, not only a not-found one, triggers the
                    // server fetch. This path calls the API without checking connectivity first.
                    try {
                        result = await diaryOfflineService.GetAuthorizedPeopleAsync(diary);
                    }
                    catch {
                        result = await diaryApiService.GetAuthorizedPersonsAsync(diary);
                        await GetAuthorizedPeoplePictures(result, RequiredDataSource.LocalFirst);
                        result = await diaryOfflineService.StoreAuthorizedPeopleAsync(result);
                    }

                    break;

                case RequiredDataSource.ServerFirst:
                    // When connected, this does the same fetch, picture load and store as the
                    // Server case; when offline, it reads the store only.
                    if (ConnectivityService.IsConnected()) {
                        result = await diaryApiService.GetAuthorizedPersonsAsync(diary);
                        await GetAuthorizedPeoplePictures(result, RequiredDataSource.LocalFirst);
                        result = await diaryOfflineService.StoreAuthorizedPeopleAsync(result);
                    }
                    else {
                        result = await diaryOfflineService.GetAuthorizedPeopleAsync(diary);
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Uses the same four-way source choice for a project's diaries, without the picture step.
        /// </summary>
        public async Task<List<Diary>> GetDiariesAsync(Project project, 
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst
        ) {
            List<Diary> result = null;
            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected()) {
                        throw new NotConnectedException();
                    }
                    result = await diaryApiService.GetDiariesAsync(project);
                    result = await diaryOfflineService.StoreDiariesAsync(result);

                    break;
                case RequiredDataSource.Local:
                    result = await diaryOfflineService.GetDiariesAsync(project);
                    break;
                case RequiredDataSource.LocalFirst:
                    try {
                        result = await diaryOfflineService.GetDiariesAsync(project);
                    }
                    catch {
                        // The fallback result is also written to the store before being returned.
                        result = await diaryApiService.GetDiariesAsync(project);
                        result = await diaryOfflineService.StoreDiariesAsync(result);
                    }

                    break;
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected()) {
                        result = await diaryApiService.GetDiariesAsync(project);
                        result = await diaryOfflineService.StoreDiariesAsync(result);
                    }
                    else {
                        result = await diaryOfflineService.GetDiariesAsync(project);
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// The offline store is looked up by id alone, while the API also needs projectId.
        /// </summary>
        public async Task<Diary> GetDiaryAsync(int projectId, int id, 
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst
        ) {
            Diary result = null;
            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected()) {
                        throw new NotConnectedException();
                    }

                    result = await diaryApiService.GetDiaryAsync(projectId, id);
                    result = await diaryOfflineService.StoreDiaryAsync(result);
                    break;
                
                case RequiredDataSource.Local:
                    result = await diaryOfflineService.GetDiaryAsync(id);
                    break;
                
                case RequiredDataSource.LocalFirst:
                    try {
                        result = await diaryOfflineService.GetDiaryAsync(id);
                    }
                    catch {
                        // Unlike the Server and ServerFirst paths, a diary fetched here is
                        // returned without being written to the store.
                        result = await diaryApiService.GetDiaryAsync(projectId, id);
                    }
                    break;
                
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected()) {
                        result = await diaryApiService.GetDiaryAsync(projectId, id);
                        result = await diaryOfflineService.StoreDiaryAsync(result);
                    }
                    else {
                        result = await diaryOfflineService.GetDiaryAsync(id);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets a single day by asking GetDiaryDaysAsync for the range date..date and taking its
        /// first entry.
        /// </summary>
        public async Task<Day> GetDiaryDayAsync(
            Diary diary,
            DateTime date,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst,
            bool refreshLocalData = false,
            bool generateOfflineDay = false
        ) {
            List<Day> days = new List<Day>();
            try {
                // refreshLocalData is passed on, so a server read here can also refresh the stored
                // day.
                days = await GetDiaryDaysAsync(diary, date, date, requiredServerData, refreshLocalData);
            } catch (OfflineDataProvider.NotFoundOfflineException e)
            {
                // Only the offline not-found exception can be answered with a generated day. Other
                // exception types are not caught here.
                if(generateOfflineDay)
                {
                    // This is a placeholder day with Id 0 and HasAnyData false. It is stored and
                    // then read back, so the result comes from the store like any other local day.
                    // SetDiaryDayNotes relies on this when notes are edited offline for a day that
                    // was never cached.
                    var offlineDay = new Day()
                    {
                        DiaryId = diary.Id,
                        Id = 0,
                        HasAnyData = false,
                        Date = date
                    };
                    await diaryOfflineService.StoreDiaryDayAsync(offlineDay);
                    days = await diaryOfflineService.GetDiaryDaysAsync(diary, date, date);
                }
                else
                    throw e;
            }
            // A null or empty result becomes NotFoundException, for example when a Server read
            // returns no entries for the date.
            if (days == null || days.Count == 0) {
                throw new NotFoundException();
            }

            return days.First();
        }

        /// <summary>
        /// Returns the days in fromDate..toDate from the chosen source. Unlike the other lookups,
        /// server results are written to the store only when refreshLocalData is true.
        /// </summary>
        public async Task<List<Day>> GetDiaryDaysAsync(
            Diary diary,
            DateTime fromDate,
            DateTime toDate,
            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst,
            bool refreshLocalData = false
        ) {
            // Stays null if requiredServerData matches none of the four cases.
            List<Day> result = null;

            switch (requiredServerData) {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected()) {
                        throw new NotConnectedException();
                    }

                    result = await diaryApiService.GetDiaryDaysAsync(diary.ProjectId, diary.Id, fromDate, toDate, true);

                    if (refreshLocalData) {
                        // Each day is stored by its own awaited call, in list order. A failure
                        // midway leaves the earlier days stored and skips the rest.
                        foreach (Day day in result)
                            await diaryOfflineService.StoreDiaryDayAsync(day);
                    }

                    break;
                case RequiredDataSource.Local:
                    result = await diaryOfflineService.GetDiaryDaysAsync(diary, fromDate, toDate);

                    break;
                case RequiredDataSource.LocalFirst:
                    try {
                        result = await diaryOfflineService.GetDiaryDaysAsync(diary, fromDate, toDate);
                    }
                    catch {
                        result = await diaryApiService.GetDiaryDaysAsync(diary.ProjectId, diary.Id, fromDate, toDate,
                            true);

                        // The fallback fetch follows the same refreshLocalData rule as the Server
                        // case.
                        if (refreshLocalData) {
                            foreach (Day day in result)
                                await diaryOfflineService.StoreDiaryDayAsync(day);
                        }
                    }

                    break;
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected()) {
                        result = await diaryApiService.GetDiaryDaysAsync(diary.ProjectId, diary.Id, fromDate, toDate,
                            true);

                        if (refreshLocalData) {
                            foreach (Day day in result)
                                await diaryOfflineService.StoreDiaryDayAsync(day);
                        }
                    }
                    else {
                        result = await diaryOfflineService.GetDiaryDaysAsync(diary, fromDate, toDate);
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// The four recent-diary methods that follow work only on the offline store and never check
        /// connectivity.
        /// </summary>
        async public Task<List<Diary>> GetLastDiariesAsync(int count)
        {
            return await diaryOfflineService.GetLastDiariesAsync(count);
        }

        async public Task<int> InsertLastAsync(Diary diary)
        {
            return await diaryOfflineService.InsertLastAsync(diary);
        }

        public async Task DeleteAllLastAsync()
        {
           await diaryOfflineService.DeleteAllLastAsync();
        }

        public async Task<int> DeleteLastAsync(Diary entity)
        {
            return await diaryOfflineService.DeleteLastAsync(entity);
        }

        /// <summary>
        /// Marks a day as non-working, or as working again. It requires a connection and passes
        /// null for the API argument that follows the date.
        /// </summary>
        public async Task SetDiaryNonWorkingDay(
            Diary diary,
            DateTime date,
            bool nonWorkingDay
        ) {
            if (!ConnectivityService.IsConnected()) {
                throw new NotConnectedException();
            }

            await diaryApiService.SetDiaryNonWorkingDay(diary, date, null, nonWorkingDay);
        }

        /// <summary>
        /// Sets or clears a user lock on a day. It works only online.
        /// </summary>
        public async Task SetDiaryDayUserLock(Diary diary, DateTime date, bool lockValue) {
            if (!ConnectivityService.IsConnected()) {
                throw new NotConnectedException();
            }

            await diaryApiService.SetDiaryDayUserLock(diary, date, lockValue);
        }

        /// <summary>
        /// Uploads a day's file together with its update time. Nothing is queued offline, so the
        /// call fails without a connection.
        /// </summary>
        public async Task UploadDiaryDayAsync(Diary diary, DateTime date, DateTime fileUpdatedAt, string fileName, 
            Stream stream
        ) {
            if (!ConnectivityService.IsConnected()) {
                throw new NotConnectedException();
            }

            await diaryApiService.UploadDiaryDayAsync(diary, date, fileUpdatedAt, fileName, stream);
        }

        /// <summary>
        /// Weather alerts are fetched by project id and are never cached.
        /// </summary>
        public async Task<List<WeatherAlert>> GetWeatherAlerts(Project project) {
            if (!ConnectivityService.IsConnected()) {
                throw new NotConnectedException();
            }

            return await diaryApiService.GetWeatherAlerts(project.Id);
        }

        /// <summary>
        /// Online, the history is fetched and stored for this diary before being returned. Offline,
        /// the stored list is returned instead of throwing.
        /// </summary>
        public async Task<List<string>> GetPartnerHistoryAsync(Diary diary) {
            if (!ConnectivityService.IsConnected()) {
                return await diaryOfflineService.GetPartnerHistoryAsync(diary);
            }

            var partnerHistoryResult = await diaryApiService.GetPartnerHistoryAsync(diary);
            await diaryOfflineService.StorePartnerHistoryAsync(diary, partnerHistoryResult);
            return partnerHistoryResult;
        }

        /// <summary>
        /// Copies the chosen sections from dateFrom to dateTo on the server and returns the API's
        /// integer result. By default attachments are included and entries by all authors are
        /// copied.
        /// </summary>
        public async Task<int> CopySectionDay(
            Diary diary,
            List<int> sectionIds,
            DateTime dateFrom,
            DateTime dateTo,
            bool copyWithAttachments = true,
            CopyEntriesAuthorOption copyEntriesAuthorOption = CopyEntriesAuthorOption.All
        ) {
            if (!ConnectivityService.IsConnected()) {
                throw new NotConnectedException();
            }

            return await diaryApiService.CopySectionDay(diary, sectionIds, dateFrom, dateTo, copyWithAttachments,
                copyEntriesAuthorOption);
        }

        /// <summary>
        /// Offline, the notes are written to the local day and flagged with
        /// EditState.MetaDataChanged before storing. Online, they go straight to the API and the
        /// store is not touched.
        /// </summary>
        public async Task SetDiaryDayNotes(Diary diary, DateTime date, string publicNote, string privateNote) {
            if (!ConnectivityService.IsConnected()) {
                // Local with generateOfflineDay set to true means a day missing from the store is
                // created as a placeholder instead of throwing.
                var day = await GetDiaryDayAsync(diary, date, RequiredDataSource.Local, false, true);
                day.PublicNote = publicNote;
                day.PrivateNote = privateNote;
                day.EditState = EditState.MetaDataChanged;
                await diaryOfflineService.StoreDiaryDayAsync(day);
            }
            else
            await diaryApiService.SetDiaryDayNotes(diary, date, publicNote, privateNote);
        }
        /// <summary>
        /// Fills PictureData on each person in place. A person whose picture is already non-empty
        /// is skipped unless the source is Server, which always reloads.
        /// </summary>
        private async Task GetAuthorizedPeoplePictures(IList<AuthorizedPerson> authorizedPeople,
            RequiredDataSource requiredDataSource = RequiredDataSource.LocalFirst
        ) {
            foreach (var authorizedPersonItem in authorizedPeople) {
                if (authorizedPersonItem.PictureData == null || authorizedPersonItem.PictureData.Length == 0 || requiredDataSource == RequiredDataSource.Server
                                                              || requiredDataSource == RequiredDataSource.Server
                ) {
                    switch (requiredDataSource) {
                        case RequiredDataSource.Server:
                            if (!ConnectivityService.IsConnected()) {
                                throw new NotConnectedException();
                            }

                            authorizedPersonItem.PictureData =
                                await diaryApiService.GetAuthorizedPersonPictureDataAsync(authorizedPersonItem);
                            break;

                        // When connected the picture comes from the API, otherwise from the
                        // offline store.
                        case RequiredDataSource.ServerFirst:
                            if (ConnectivityService.IsConnected()) {
                                authorizedPersonItem.PictureData =
                                    await diaryApiService.GetAuthorizedPersonPictureDataAsync(authorizedPersonItem);
                            }
                            else {
                                authorizedPersonItem.PictureData =
                                    await diaryOfflineService.GetAuthorizedPersonPictureDataAsync(
                                        authorizedPersonItem);
                            }

                            break;

                        case RequiredDataSource.LocalFirst:
                            // The flag is set only when the offline read throws. Only then is the
                            // picture requested from the API, without a connectivity check.
                            var loaded = false;
                            try {
                                authorizedPersonItem.PictureData =
                                    await diaryOfflineService.GetAuthorizedPersonPictureDataAsync(
                                        authorizedPersonItem);
                            }
                            catch {
                                loaded = true;
                            }

                            if (loaded) {
                                {
                                    authorizedPersonItem.PictureData =
                                        await diaryApiService.GetAuthorizedPersonPictureDataAsync(authorizedPersonItem);
                                }
                            }

                            break;

                        case RequiredDataSource.Local:
                            authorizedPersonItem.PictureData =
                                await diaryOfflineService.GetAuthorizedPersonPictureDataAsync(authorizedPersonItem);
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same source rules as the authorized-people lookup, for one person; nothing is stored.
        /// </summary>
        public async Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id, RequiredDataSource requiredServerData)
        {
            switch (requiredServerData) {
                case RequiredDataSource.Local:
                    return await diaryOfflineService.GetAuthorizedPersonAsync(id);

                case RequiredDataSource.LocalFirst:
                    try {
                        return await diaryOfflineService.GetAuthorizedPersonAsync(id);
                    }
                    catch {
                        return await diaryApiService.GetAuthorizedPersonAsync(id);
                    }

                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected()) {
                        throw new NotConnectedException();
                    }

                    return await diaryApiService.GetAuthorizedPersonAsync(id);

                // The default branch covers ServerFirst and any other value: it uses the API when
                // connected and the store otherwise.
                default:
                    if (ConnectivityService.IsConnected()) {
                        return await diaryApiService.GetAuthorizedPersonAsync(id);
                    }

                    return await diaryOfflineService.GetAuthorizedPersonAsync(id);
            }
        }

        /// <summary>
        /// The picture rules of the authorized-people lookup, for one person. The picture is also
        /// set on the person.
        /// </summary>
        public async Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson, RequiredDataSource requiredServerData)
        {
            // A person who already has a non-empty picture keeps it unless the source is Server,
            // so the existing bytes are returned without any lookup.
            await GetAuthorizedPeoplePictures(new List<AuthorizedPerson> { authorizedPerson }, requiredServerData);
            return authorizedPerson.PictureData;
        }

        /// <summary>
        /// Asks the API directly, with no connectivity check and no offline fallback.
        /// </summary>
        public async Task<AuthorizedPerson> GetCurrentLoggedAuthorizedPerson(Diary diary)
        {
            return await diaryApiService.GetCurrentLoggedAuthorizedPerson(diary);
        }

        /// <summary>
        /// Reconciles a day's notes edited offline with the server copy and saves the merged notes.
        /// It then returns the day read again with ServerFirst and refreshLocalData true, which
        /// also stores it locally when connected.
        /// </summary>
        public async Task<Day> SyncLocalDay(Diary diary, DateTime date)
        {
            // When offline, the Server read throws NotConnectedException, and the filter below
            // sends control to the local-only fallback.
            try
            {
                //get server diary entity
                var serverDay = await GetDiaryDayAsync(diary, date, RequiredDataSource.Server, false);
                // With generateOfflineDay false, a day never stored locally raises the offline
                // not-found exception. The filter below does not catch it, so the sync fails
                // instead of falling back.
                var localDay = await GetDiaryDayAsync(diary, date, RequiredDataSource.Local, false);

                //compare public and private notes:
                if (!string.Equals(serverDay.PrivateNote, localDay.PrivateNote)
                    || !string.Equals(serverDay.PublicNote, localDay.PublicNote))
                { 

                    // Each note is merged separately, so an unchanged note is not joined to
                    // itself, and a note left empty offline keeps the server's.
                    if (localDay.PrivateNote != null && !string.Equals(serverDay.PrivateNote, localDay.PrivateNote))
                    {
                        // A null server note takes the local one.
                        if (serverDay.PrivateNote == null
                            || (localDay.PrivateNote.Length > serverDay.PrivateNote.Length
                                && localDay.PrivateNote.Substring(0, serverDay.PrivateNote.Length)
                                == serverDay.PrivateNote))
                            serverDay.PrivateNote = localDay.PrivateNote;
                        else
                            serverDay.PrivateNote = $"{serverDay.PrivateNote}\n{localDay.PrivateNote}";
                    }


                    // Example: server "Rain" and local "Rain, wind" gives "Rain, wind", because
                    // the local note extends the server's. Server "Rain" and local "Sun" gives
                    // "Rain\nSun".
                    if (localDay.PublicNote != null && !string.Equals(serverDay.PublicNote, localDay.PublicNote))
                    {
                        if (serverDay.PublicNote == null
                            || (localDay.PublicNote.Length > serverDay.PublicNote.Length
                                && localDay.PublicNote.Substring(0, serverDay.PublicNote.Length)
                                == serverDay.PublicNote))
                            serverDay.PublicNote = localDay.PublicNote;
                        else
                            serverDay.PublicNote = $"{serverDay.PublicNote}\n{localDay.PublicNote}";
                    }

                    //save to the server
                    await SetDiaryDayNotes(diary, date, serverDay.PublicNote, serverDay.PrivateNote);
                }
                //reload the day from server
                return await GetDiaryDayAsync(diary, date, RequiredDataSource.ServerFirst, true, false);
            }
            catch (Exception e) when (e is NotConnectedException)
            {
                //try return the offline day
                return await GetDiaryDayAsync(diary, date, RequiredDataSource.Local, false, false);
            }
        }
    }
}
