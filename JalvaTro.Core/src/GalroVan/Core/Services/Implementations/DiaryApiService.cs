/*
 * Wraps the diary endpoints of a REST API under /api/projects/{projectId}/diaries and turns their
 * responses into app models. Each public method builds a request with the base class's
 * CreateRestRequest, fills the route segments from a Diary or from raw ids, and sends it through a
 * base ExecuteTaskAsync overload or, for file downloads, straight through RestClient. Response
 * items are mapped into Diary, Day, AuthorizedPerson or WeatherAlert objects by the mapper
 * classes. Every date in a route, query or body is written as yyyy-MM-dd with the invariant
 * culture, so the text never depends on the device culture. Downloading a daily report needs a
 * fixed order of calls: generate it, fetch a token for that day, then request the file with that
 * token.
 */
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Data.DbModels;
using JalvaTro.Data.Models;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Diary;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Holds no fields of its own; every call starts from a new request built by the base class, so
    /// calls do not depend on each other except in the download sequence.
    /// </summary>
    public class DiaryApiService : BaseApiService, IDiaryApiService
    {
        public DiaryApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) 
        : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {
        }

        /// <summary>
        /// Asks the server to build the daily report for one day and returns nothing; forSigning is
        /// passed through so the server can build the variant that is meant for signing.
        /// </summary>
        public async Task GenerateDiaryDayAsync(Diary diary, DateTime date, bool forSigning, CancellationToken cancellationToken)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/daily-report/generate");
            // Forces the response content type to JSON before RestSharp deserializes, so the body
            // is read as JSON whatever header the server sends back.
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            // The invariant culture keeps the Gregorian calendar and ASCII digits, so a device set
            // to another calendar still sends the same route text.
            request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
            request.AddParameter("forSigning", forSigning);

            // This is the only call in the method that takes the cancellation token, so cancelling
            // stops the wait for the server and nothing else.
            MyHttpResponse response = await ExecuteTaskAsync(request, cancellationToken);

            // No body is read from this call, so an error in the response can only reach the
            // caller through this check.
            CheckResponseErrors(response);
        }
        
        /// <summary>
        /// Returns the raw bytes of the daily report for one day, after three requests made in
        /// sequence: generate, token, file.
        /// </summary>
        public async Task<byte[]> DownloadDiaryDayAsync(Diary diary, DateTime date, bool forSigning, CancellationToken cancellationToken)
        {
            const string dateFormat = "yyyy-MM-dd";

            //First, generate the document so it will be generated and ready when the user requests it
            await GenerateDiaryDayAsync(diary, date, forSigning, cancellationToken);
            
            // The token is requested only after generation has finished, so it is issued for a
            // report that already exists on the server.
            string token = await GetAttachmentTokenAsync(diary.ProjectId, diary.Id, date);

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/daily-report");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
            // The token goes in as a parameter named Token instead of a header, next to the usual
            // authentication that CreateRestRequest sets up.
            request.AddParameter("Token", token);

            // Goes to RestClient directly instead of ExecuteTaskAsync, so the body comes back as
            // an IRestResponse whose bytes are not deserialized.
            IRestResponse response = await RestClient.ExecuteAsync(request, cancellationToken);

            CheckResponseErrors(response);

            // Wrapping RawBytes in Task.FromResult completes at once; the caller receives the file
            // body exactly as the server sent it.
            return await Task.FromResult(response.RawBytes);
        }

        /// <summary>
        /// Fetches the short token that the daily-report download route expects and returns just
        /// its Token string from the TokenResponse body.
        /// </summary>
        private async Task<string> GetAttachmentTokenAsync(int projectId, int diaryId, DateTime date)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/daily-report/token");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("diaryId", diaryId);
            request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));

            var response = await ExecuteTaskAsync<TokenResponse>(request);

            return response.Data.Token;
        }

        /// <summary>
        /// Downloads the person's picture from the URL held in Picture; it returns null when there
        /// is no URL and also when the server answers with a non-success status.
        /// </summary>
        public async Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson)
        {
            if (string.IsNullOrEmpty(authorizedPerson.Picture))
            {
                return null;
            }

            // A plain HttpClient is used instead of the REST client, so no API authentication is
            // added here and Picture has to be an absolute URL that can be fetched as is.
            var httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.GetAsync(authorizedPerson.Picture);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        /// <summary>
        /// Lists the diary's authorized persons; each mapped person gets a back-reference to the
        /// diary that was passed in, so callers can reach its project and id.
        /// </summary>
        public async Task<List<AuthorizedPerson>> GetAuthorizedPersonsAsync(Diary diary)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/persons");
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);

            MyHttpResponse<GetAuthorizedPersonsResponse> response = await ExecuteTaskAsync<GetAuthorizedPersonsResponse>(request);

            var results = new List<AuthorizedPerson>();
            foreach (AuthorizedPersonResponseModel authorizedPersonResponse in response.Data.Items)
            {
                AuthorizedPerson result = AuthorizedPersonMapper.Map(new AuthorizedPerson(), authorizedPersonResponse);
                result.Diary = diary;
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// The API serves authorized persons only as the diary's list (persons) and the signed-in
        /// person (persons/find); there is no route for one person by id, and nothing calls this.
        /// </summary>
        public Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id)
        {
            throw new NotSupportedException("Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id)");
        }

        /// <summary>
        /// Lists the diaries of a project and sets each one's Project to the instance that was
        /// passed in instead of a copy built from the response.
        /// </summary>
        public async Task<List<Diary>> GetDiariesAsync(Project project)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries");
            request.AddUrlSegment("projectId", project.Id);

            MyHttpResponse<GetDiariesResponse> response = await ExecuteTaskAsync<GetDiariesResponse>(request);

            var results = new List<Diary>();
            foreach (DiaryResponseModel diaryResponse in response.Data.Items)
            {
                Diary result = DiaryMapper.Map(new Diary(), diaryResponse);
                result.Project = project;                
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Fetches one diary by project and diary id; unlike GetDiariesAsync it leaves Project
        /// unset on the result.
        /// </summary>
        public async Task<Diary> GetDiaryAsync(int projectId, int id)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{id}");
            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("id", id);

            MyHttpResponse<GetDiaryResponse> response = await ExecuteTaskAsync<GetDiaryResponse>(request); 

            return DiaryMapper.Map(new Diary(), response.Data.Diary);
        }

        /// <summary>
        /// Convenience overload that takes its two ids from the diary.
        /// </summary>
        public async Task<List<string>> GetPartnerHistoryAsync(Diary diary)
        {
            return await GetPartnerHistoryAsync(diary.ProjectId, diary.Id);
        }

        public async Task<List<string>> GetPartnerHistoryAsync(int projectId, int id)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{id}/partners");
            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("id", id);
            // Sends allrecords as true so the request asks for the whole partner history instead
            // of a filtered part.
            request.AddParameter("allrecords", true);

            MyHttpResponse<GetPartnerHistoryResponse> response = await ExecuteTaskAsync<GetPartnerHistoryResponse>(request);

            var results = new List<string>();
            // A response with no Items list yields an empty list rather than an exception.
            if (response.Data.Items != null)
            {
                foreach (string partner in response.Data.Items)
                {
                    results.Add(partner);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the diary days between fromDate and toDate, both sent as yyyy-MM-dd query
        /// values.
        /// </summary>
        public async Task<List<Day>> GetDiaryDaysAsync(int projectId, int diaryId, DateTime fromDate, DateTime toDate, bool refreshLocalData = true)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days");
            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("diaryId", diaryId);
            // AddOrUpdateParameter replaces a parameter of the same name if one is already
            // present, so each bound is sent once.
            request.AddOrUpdateParameter("FromDate", fromDate.ToString(dateFormat, CultureInfo.InvariantCulture));
            request.AddOrUpdateParameter("ToDate", toDate.ToString(dateFormat, CultureInfo.InvariantCulture));

            MyHttpResponse<GetDaysResponse> response = await ExecuteTaskAsync<GetDaysResponse>(request);

            var results = new List<Day>();
            foreach (DayResponseModel dayResponse in response.Data.Items)
            {
                Day result = DayMapper.Map(new Day(), dayResponse);
                // Days without lock data get LockInfo with Lock.None, so callers can read
                // result.LockInfo.Lock without first testing for null.
                if (result.LockInfo == null)
                {
                    result.LockInfo = new LockInfo { Lock = Lock.None };
                }
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Maps the project's weather alerts with DiaryMapper; when the response has no Items list,
        /// the result stays an empty list.
        /// </summary>
        public async Task<List<WeatherAlert>> GetWeatherAlerts(int projectId)
        {
            var result = new List<WeatherAlert>();

            var request = await CreateRestRequest("/api/projects/{projectId}/weather/alerts");
            request.AddUrlSegment("projectId", projectId);

            MyHttpResponse<GetAlertsResponse> response = await ExecuteTaskAsync<GetAlertsResponse>(request);

            if (response.Data.Items != null)
            {
                foreach (GetAlertsForecastAlert item in response.Data.Items)
                {
                    WeatherAlert weatherAlert = DiaryMapper.Map(new WeatherAlert(), item);
                    result.Add(weatherAlert);
                }
            }

            return result;
        }

        /// <summary>
        /// Marks a day or a range of days as working or non-working with a POST whose JSON body
        /// carries the dates and the flag.
        /// </summary>
        public async Task SetDiaryNonWorkingDay(Diary diary, DateTime fromDate, DateTime? toDate, bool nonWorkingDay)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/nonworking", Method.POST);
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);

            var setNonWorkingDayRequest = new SetNonWorkingDayRequestModel
            {
                FromDate = fromDate.ToString(dateFormat, CultureInfo.InvariantCulture),
                NonWorkingDay = nonWorkingDay
            };

            // ToDate is filled only when a value is given; otherwise the model keeps its initial
            // value and the request covers fromDate alone.
            if (toDate != null)
                setNonWorkingDayRequest.ToDate = toDate.Value.ToString(dateFormat, CultureInfo.InvariantCulture);

            request.AddJsonBody(setNonWorkingDayRequest);

            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Sets or clears the user lock on one day by posting a body whose Lock field carries
        /// lockValue.
        /// </summary>
        public async Task SetDiaryDayUserLock(Diary diary, DateTime date, bool lockValue)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/user-lock", Method.POST);
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));

            var setDayModel = new SetUserLockDayRequest
            {
                Lock = lockValue
            };

            request.AddJsonBody(setDayModel);

            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Uploads a daily-report file for one day as multipart form data.
        /// </summary>
        public async Task UploadDiaryDayAsync(Diary diary, DateTime date, DateTime fileUpdatedAt, string fileName, System.IO.Stream stream)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/daily-report", Method.POST);
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
            
            using (var ms = new System.IO.MemoryStream())
            {
                // CopyTo reads from the stream's current position to its end, so a caller that has
                // already read part of the stream must rewind it first; the stream is neither
                // closed nor rewound here.
                stream.CopyTo(ms);
                byte[] data = ms.ToArray();
                // fileName serves as both the form field name and the file name of the upload
                // part.
                request.AddFile(fileName, data, fileName);
            }

            // Forces a multipart body even in cases where RestSharp would otherwise choose a
            // different encoding.
            request.AlwaysMultipartFormData = true;

            await ExecuteTaskAsync<EmptyResponseModel>(request);
        }

        /// <summary>
        /// Copies the entries of the chosen sections from dateFrom into dateTo and returns how many
        /// entries the server duplicated; sectionIds must not be null, because ToArray is called on
        /// it.
        /// </summary>
        public async Task<int> CopySectionDay(Diary diary, List<int> sectionIds, DateTime dateFrom, DateTime dateTo, bool copyWithAttachments = true, 
            CopyEntriesAuthorOption copyEntriesAuthorOption = CopyEntriesAuthorOption.All)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/duplicate-entries", Method.POST);
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            // The target day goes in the route and the source day in the body, so swapping the two
            // dates would copy in the opposite direction.
            request.AddUrlSegment("date", dateTo.ToString(dateFormat, CultureInfo.InvariantCulture));

            var model = new DuplicateDayEntriesRequestModel
            {
                SourceDate = dateFrom.ToString(dateFormat, CultureInfo.InvariantCulture),
                CopyWithAttachments = copyWithAttachments,
                CopyEntriesAuthorOption = (int)copyEntriesAuthorOption,
                SectionIds = sectionIds.ToArray()
            };

            request.AddJsonBody(model);

            var response = await ExecuteTaskAsync<DuplicateDayEntriesResponseModel>(request);

            return response.Data.DuplicatedEntriesCount;
        }

        /// <summary>
        /// Posts the public note and the private note of one day together in a single body.
        /// </summary>
        public async Task SetDiaryDayNotes(Diary diary, DateTime date, string publicNote, string privateNote)
        {
            const string dateFormat = "yyyy-MM-dd";

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}", Method.POST);
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));

            var model = new SetUpdateDayNotesRequestModel
            {
                PublicNote = publicNote,
                PrivateNote = privateNote
            };

            request.AddJsonBody(model);

            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Looks up the authorized person on this diary that matches the signed-in user through the
        /// persons/find route.
        /// </summary>
        public async Task<AuthorizedPerson> GetCurrentLoggedAuthorizedPerson(Diary diary)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/persons/find");
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);

            MyHttpResponse<GetAuthorizedPersonResponse> response = await ExecuteTaskAsync<GetAuthorizedPersonResponse>(request);

            return AuthorizedPersonMapper.Map(new AuthorizedPerson(), response.Data.AuthorizedPerson);
        }
    }
}
