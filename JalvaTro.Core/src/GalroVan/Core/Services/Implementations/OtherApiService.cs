/*
 * Wraps the REST endpoints for "other" diary entries of a project diary section: loading a day's
 * header, reading, creating, updating and deleting entries, listing references and notifications,
 * sending notifications, fetching specifications and lookups, and generating, downloading and
 * uploading entry reports. Each method builds a request through the base class's
 * CreateRestRequest, fills the route segments from the Section's diary, project and section ids,
 * runs it through the base execute helpers, and maps wire models to app models with OtherMapper.
 * Entry-scoped routes take the day from entry.Header.Date, so those entries need a header.
 * Downloading a report first generates it and then fetches a token, in that order.
 */
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Other;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Stateless apart from what BaseApiService holds, so one instance can serve every section and
    /// entry passed in.
    /// </summary>
    public class OtherApiService : BaseApiService, IOtherApiService
    {
        /// <summary>
        /// All dependencies are handed straight to BaseApiService; this class adds no fields of its
        /// own.
        /// </summary>
        public OtherApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {
        }

        /// <summary>
        /// Loads the header of one section for one day and tags it with the section and the
        /// server's CanCreateTickets flag.
        /// </summary>
        public async Task<OtherHeader> GetOthersAsync(Section section, DateTime date)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            // The date segment is formatted with the invariant culture as a four-digit year,
            // two-digit month and two-digit day joined by hyphens. Month 3, day 7 becomes "03" and
            // "07" whatever the device's culture or calendar. Every dated route in this class uses
            // the same format.
            request.AddUrlSegment("date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            var response = await this.ExecuteTaskAsync<GetOthersResponse>(request);
            // A response without a header becomes a NotFoundException, so callers never receive a
            // half-filled OtherHeader.
            if (response.Data.OtherHeader == null)
            {
                throw new NotFoundException("OtherHeader.Id==null");
            }

            // The target object already carries Section and CanCreateTickets, so the mapper fills
            // in the remaining fields from the wire header on top of them.
            return OtherMapper.Map(new OtherHeader { Section = section, CanCreateTickets = response.Data.CanCreateTickets }, response.Data.OtherHeader);
        }

        /// <summary>
        /// Re-reads a single entry from the server, then keeps the caller's header link and header
        /// id so the result fits into the same in-memory structure as the entry passed in.
        /// </summary>
        public async Task<OtherEntry> GetEntryAsync(OtherEntry entry, Section section, DateTime date)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            var response = await this.ExecuteTaskAsync<GetOtherEntryResponse>(request);

            // The mapper gets null for its section argument. The header is copied from the
            // caller's entry just below rather than rebuilt from the response.
            OtherEntry result = OtherMapper.Map(new OtherEntry(), response.Data.otherEntry, null);
            result.Header = entry.Header;
            // A header id of zero counts as unset. In that case the id is derived from the section
            // id and the day through SectionDateToId.ToInt, so entries of the same section and day
            // share one header id.
            if (entry.OtherHeaderId != 0)
            {
                result.OtherHeaderId = entry.OtherHeaderId;
            }
            else
            {
                result.OtherHeaderId = SectionDateToId.ToInt(section.Id, date);
            }

            return result;
        }

        /// <summary>
        /// Creates an entry and returns the id the server assigned to it. The caller must store
        /// that id before later update, delete or report calls, because they all put entry.Id in
        /// the route.
        /// </summary>
        public async Task<int> PostCreateEntryAsync(Section section, DateTime date, OtherEntry entry)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries", Method.POST);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            // Create and update send the same request model, so a field added to the create
            // mapping also reaches updates.
            var requestModel = OtherMapper.Map(new CreateOtherEntryRequestModel(), entry);
            request.AddJsonBody(requestModel);
            var response = await this.ExecuteTaskAsync<IdResponseModel>(request);
            return response.Data.Id;
        }

        /// <summary>
        /// Replaces the stored entry identified by entry.Id with the mapped contents of entry; the
        /// response body is not read.
        /// </summary>
        public async Task PutUpdateEntryAsync(Section section, DateTime date, OtherEntry entry)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}", Method.PUT);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            var requestModel = OtherMapper.Map(new CreateOtherEntryRequestModel(), entry);
            request.AddJsonBody(requestModel);
            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Only the route identifies what is deleted; nothing from the entry but its id and header
        /// date is sent.
        /// </summary>
        public async Task DeleteEntryAsync(Section section, DateTime date, OtherEntry entry)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}", Method.DELETE);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Lists entries that the server reports as referenced by the given entry, each mapped with
        /// the section passed in.
        /// </summary>
        public async Task<List<OtherEntry>> GetOtherEntryReferencesList(Section section, OtherEntry entry)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/references", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            var response = await this.ExecuteTaskAsync<GetReferencedOtherEntriesResponse>(request);

            var list = new List<OtherEntry>();
            // A missing Items collection yields an empty list instead of null, so callers can
            // enumerate the result directly.
            if (response.Data.Items != null)
            {
                foreach (var item in response.Data.Items)
                {
                    list.Add(OtherMapper.Map(new OtherEntry(), item, section));
                }
            }

            return list;
        }

        /// <summary>
        /// Asks the server to build the entry's report; forSigning is sent as a query parameter and
        /// picks the report variant. Nothing is returned, and CheckResponseErrors handles a failed
        /// response.
        /// </summary>
        public async Task GenerateOtherEntryReportAsync(Section section, OtherEntry entry, CancellationToken cancellationToken, bool forSigning = false)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/other-entry-report/generate", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            request.AddParameter("forSigning", forSigning);
            var response = await ExecuteTaskAsync(request, cancellationToken);
            CheckResponseErrors(response);
        }

        /// <summary>
        /// Three requests in a fixed order: generate the report, obtain a download token, then
        /// fetch the file with that token. Skipping the generate step could fetch a missing or
        /// stale report, and the token is requested fresh for each download.
        /// </summary>
        public async Task<byte[]> DownloadOtherEntryReportAsync(Section section, OtherEntry entry, CancellationToken cancellationToken, bool forSigning = false)
        {
            await GenerateOtherEntryReportAsync(section, entry, cancellationToken, forSigning);
            var token = await GetAttachmentTokenAsync(section, entry);
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/other-entry-report", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            request.AddParameter("Token", token);
            // Goes straight to RestClient.ExecuteAsync instead of the typed helper because the
            // body is a binary file, not JSON, and the raw bytes are returned as they arrived.
            var response = await RestClient.ExecuteAsync(request, cancellationToken);
            CheckResponseErrors(response);
            return await Task.FromResult(response.RawBytes);
        }

        /// <summary>
        /// Sends a report file for the entry as multipart form data. The whole stream, from its
        /// current position to its end, is read into memory first, so memory use grows with the
        /// file size.
        /// </summary>
        public async Task UploadOtherEntryReportAsync(Section section, OtherEntry entry, string fileName, CancellationToken cancellationToken, Stream stream)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/other-entry-report", Method.POST);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                var streamBytes = memoryStream.ToArray();
                // fileName is used both as the form field name and as the file name the server
                // sees.
                request.AddFile(fileName, streamBytes, fileName);
            }

            // Forces a multipart body so the file is sent as a form part even where RestSharp
            // would otherwise choose a different encoding.
            request.AlwaysMultipartFormData = true;
            await ExecuteTaskAsync<EmptyResponseModel>(request);
        }

        /// <summary>
        /// Same upload flow as UploadOtherEntryReportAsync but aimed at the authorized-report
        /// route, for a report that has already gone through authorization.
        /// </summary>
        public async Task UploadOtherEntryAuthorizedReportAsync(Section section, OtherEntry entry, string fileName, CancellationToken cancellationToken, Stream stream)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/authorized-other-entry-report", Method.POST);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                var streamBytes = memoryStream.ToArray();
                request.AddFile(fileName, streamBytes, fileName);
            }

            request.AlwaysMultipartFormData = true;
            await ExecuteTaskAsync<EmptyResponseModel>(request);
        }

        /// <summary>
        /// Fetches the short token that DownloadOtherEntryReportAsync passes as its Token query
        /// parameter.
        /// </summary>
        private async Task<string> GetAttachmentTokenAsync(Section section, OtherEntry entry)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/other-entry-report/token", Method.GET);
            // Overrides the response content type before deserialization so RestSharp parses the
            // body as JSON into TokenResponse whatever content type the server declares.
            request.OnBeforeDeserialization = resp => { resp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            var response = await this.ExecuteTaskAsync<TokenResponse>(request);
            return response.Data.Token;
        }

        /// <summary>
        /// Lists the notifications recorded for an entry; as with references, a missing Items
        /// collection produces an empty list.
        /// </summary>
        public async Task<List<OtherEntryNotificationModel>> GetOtherEntryNotificationsListAsync(Section section, OtherEntry entry)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/notifications", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            var response = await this.ExecuteTaskAsync<GetOtherEntryNotificationsResponse>(request);

            var items = new List<OtherEntryNotificationModel>();
            if (response.Data.Items != null)
            {
                foreach (var item in response.Data.Items)
                {
                    items.Add(OtherMapper.Map(new OtherEntryNotificationModel(), item));
                }
            }

            return items;
        }

        /// <summary>
        /// Sends an entry notification to the given authorized person ids, which go in the JSON
        /// body rather than the route. The id returned by the server is not used.
        /// </summary>
        public async Task PostSendOtherEntryNotificationAsync(Section section, OtherEntry entry, int[] authorizedPersonIds)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/others/{sectionId}/entries/{id}/notification-send", Method.POST);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("date", entry.Header.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            request.AddUrlSegment("id", entry.Id);
            var requestModel = new SendOtherEntryNotificationRequestModel();
            requestModel.AuthorizedPersonIds = authorizedPersonIds;

            request.AddJsonBody(requestModel);
            await ExecuteTaskAsync<IdResponseModel>(request);
        }

        /// <summary>
        /// Fetches specification strings for a section, filtered by the specification query
        /// parameter. The route has no date, so results apply to the whole diary section.
        /// </summary>
        public async Task<List<string>> GetOtherEntrySpecificationsAsync(Section section, string specification)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/others/{sectionId}/specifications", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("sectionId", section.Id);
            request.AddParameter("specification", specification);
            var response = await this.ExecuteTaskAsync<GetOtherEntrySpecificationsResponse>(request);
            // Copies the server's array into a new List so callers can modify the result without
            // touching the response object.
            return new List<string>(response.Data.Specifications);
        }

        /// <summary>
        /// Loads the section-wide lookup values used when editing entries; like specifications,
        /// they do not depend on a day.
        /// </summary>
        public async Task<OtherEntryLookupsModel> GetLookupsAsync(Section section)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/others/{sectionId}/lookups", Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("sectionId", section.Id);
            var response = await this.ExecuteTaskAsync<GetOtherLookupsResponse>(request);
            return OtherMapper.Map(new OtherEntryLookupsModel(), response.Data);
        }
    }
}
