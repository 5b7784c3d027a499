/*
 * Builds each material route through CreateDayRequest or CreateSectionRequest, which start from
 * BaseApiService's CreateRestRequest and fill the project, diary and section segments from the
 * Section, plus the date for day routes. Each method then sends the request with ExecuteTaskAsync
 * and maps the typed Data through MaterialMapper, or discards the response for writes. Day routes
 * take the HTTP verb as an argument, while section routes are always GET and pass their filters as
 * parameters. The service holds no state of its own, so calls may come in any order once
 * section.Diary is set.
 */
#region Namespaces

using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Material;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;

#endregion

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Client for one diary section's material records on a given day, on the routes of the plant
    /// and labour sections. Every route is scoped by project, diary and section, taken from the
    /// Section and its Diary, so section.Diary must be set before any call.
    /// </summary>
    public class MaterialApiService : BaseApiService, IMaterialApiService, IMyApiService
    {
        /// <summary>
        /// Four-digit year, then two-digit month and day; used with InvariantCulture so the
        /// device's culture cannot change the date segment of the URL.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Adds no dependencies of its own; every argument goes to BaseApiService, whose
        /// CreateRestRequest and ExecuteTaskAsync all methods here use.
        /// </summary>
        public MaterialApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {
        }

        /// <summary>
        /// A header without Id means no record for this day and is raised as NotFoundException.
        /// </summary>
        public async Task<MaterialHeader> GetMaterialsAsync(Section section, DateTime date)
        {
            RestRequest request = await CreateDayRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/materials/{sectionId}", Method.GET, section, date);

            MyHttpResponse<GetMaterialsResponse> response = await ExecuteTaskAsync<GetMaterialsResponse>(request);

            // Id is nullable, and the server answers a day without material records with a header
            // that has no Id, so a null Id becomes an exception rather than an empty header.
            if (response.Data.MaterialHeader.Id == null)
            {
                throw new NotFoundException("MaterialHeader.Id==null");
            }

            // Maps the response header into a fresh MaterialHeader and ties it to the section
            // passed in.
            return MaterialMapper.Map(new MaterialHeader(), response.Data.MaterialHeader, section);
        }

        public async Task PostHeaderDescriptionAsync(Section section, DateTime date, string description)
        {
            // Same resource as GetMaterialsAsync, but a POST, which sends the day header's
            // description instead of reading the header.
            RestRequest request = await CreateDayRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/materials/{sectionId}", Method.POST, section, date);

            request.AddJsonBody(new HeaderDescriptionRequestModel() { Description = description });

            // The response is discarded, so no status is checked at this level.
            _ = await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Returns the new id; the entry itself is not given it here.
        /// </summary>
        public async Task<int> PostCreateEntryAsync(Section section, DateTime date, MaterialEntry entry)
        {
            RestRequest request = await CreateDayRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/materials/{sectionId}/entries", Method.POST, section, date);

            // Create and update both send CreateMaterialEntryRequestModel; the entry's id is not
            // in the body.
            request.AddJsonBody(MaterialMapper.Map(new CreateMaterialEntryRequestModel(), entry));

            MyHttpResponse<IdResponseModel> response = await ExecuteTaskAsync<IdResponseModel>(request);
            // The server's new id is returned, and the caller must store it on the entry.
            return response.Data.Id;
        }

        public async Task PutUpdateEntryAsync(Section section, DateTime date, MaterialEntry entry)
        {
            RestRequest request = await CreateDayRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/materials/{sectionId}/entries/{id}", Method.PUT, section, date);
            // Fills the {id} segment after CreateDayRequest has filled the project, diary, date
            // and section segments.
            request.AddUrlSegment("id", entry.Id);

            // Same body as create; on update the record is chosen by the {id} segment, not by the
            // body.
            request.AddJsonBody(MaterialMapper.Map(new CreateMaterialEntryRequestModel(), entry));

            _ = await ExecuteTaskAsync(request);
        }

        public async Task DeleteEntryAsync(Section section, DateTime date, MaterialEntry entry)
        {
            // Carries no body; the entry is identified only by the URL segments.
            RestRequest request = await CreateDayRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/materials/{sectionId}/entries/{id}", Method.DELETE, section, date);
            request.AddUrlSegment("id", entry.Id);

            _ = await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Refetches one entry and keeps it on the header of the entry passed in; a header id of 0
        /// is derived from the section and date.
        /// </summary>
        public async Task<MaterialEntry> GetEntryAsync(MaterialEntry entry, Section section, DateTime date)
        {
            RestRequest request = await CreateDayRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/materials/{sectionId}/entries/{id}", Method.GET, section, date);
            request.AddUrlSegment("id", entry.Id);

            MyHttpResponse<GetMaterialEntryResponse> response = await ExecuteTaskAsync<GetMaterialEntryResponse>(request);
            MaterialEntry entryCall = MaterialMapper.Map(new MaterialEntry(), response.Data.materialEntry);
            // The mapped entry takes the caller's Header object, so the refetched entry stays
            // attached to the header the caller already holds.
            entryCall.Header = entry.Header;
            // A header id of 0 is treated as unknown. For example, MaterialHeaderId 42 is kept as
            // it is, while 0 is replaced by SectionDateToId.ToInt(section.Id, date).
            entryCall.MaterialHeaderId = entry.MaterialHeaderId != default(int) ? entry.MaterialHeaderId : SectionDateToId.ToInt(section.Id, date);

            return entryCall;
        }

        /// <summary>
        /// History of the section across the whole diary.
        /// </summary>
        public async Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section)
        {
            // Sends no filter, so the server returns the section's history for the whole diary.
            return await GetHistoryAsync(await CreateSectionRequest("/api/projects/{projectId}/diaries/{diaryId}/materials/{sectionId}/history", section));
        }

        /// <summary>
        /// History of the section filtered by name.
        /// </summary>
        public async Task<List<MaterialEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name)
        {
            RestRequest request = await CreateSectionRequest("/api/projects/{projectId}/diaries/{diaryId}/materials/{sectionId}/history", section);
            // On a GET, AddParameter's default GetOrPost type puts Name into the query string.
            request.AddParameter("Name", name);

            return await GetHistoryAsync(request);
        }

        /// <summary>
        /// The "c" flag asks for all records and is sent only when allRecords is true.
        /// </summary>
        public async Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit, bool allRecords = false)
        {
            RestRequest request = await CreateSectionRequest("/api/projects/{projectId}/diaries/{diaryId}/materials/{sectionId}/units", section);
            request.AddParameter("Unit", unit);
            if (allRecords)
            {
                // The flag is left out entirely when allRecords is false, rather than being sent
                // as false.
                request.AddParameter("c", true);
            }

            // The units reply is read with the same response model as the work entries' units.
            MyHttpResponse<GetWorkEntryUnitsResponse> response = await ExecuteTaskAsync<GetWorkEntryUnitsResponse>(request);

            // Copies the array into a new list; the List constructor throws ArgumentNullException
            // if Units is null.
            return new List<string>(response.Data.Units);
        }

        public async Task<List<string>> GetMaterialEntryOwnersAsync(Section section, string owner)
        {
            RestRequest request = await CreateSectionRequest("/api/projects/{projectId}/diaries/{diaryId}/materials/{sectionId}/owners", section);
            request.AddParameter("Owner", owner);

            MyHttpResponse<GetMaterialEntryOwnersResponse> response = await ExecuteTaskAsync<GetMaterialEntryOwnersResponse>(request);

            // Like the units list, a null Owners array makes the List constructor throw.
            return new List<string>(response.Data.Owners);
        }

        public async Task<MaterialEntryLookupsModel> GetLookupsAsync(Section section)
        {
            RestRequest request = await CreateSectionRequest("/api/projects/{projectId}/diaries/{diaryId}/materials/{sectionId}/lookups", section);

            MyHttpResponse<GetMaterialLookupsResponse> response = await ExecuteTaskAsync<GetMaterialLookupsResponse>(request);

            // The whole response is mapped, not just one property of it.
            return MaterialMapper.Map(new MaterialEntryLookupsModel(), response.Data);
        }

        private async Task<RestRequest> CreateDayRequest(string resource, Method method, Section section, DateTime date)
        {
            RestRequest request = await CreateRestRequest(resource, method);
            // Reads section.Diary here, so a section without a Diary fails before anything is
            // sent.
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            // Formats the date with DateFormat and InvariantCulture, so the same day always gives
            // the same segment.
            request.AddUrlSegment("date", date.ToString(DateFormat, CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);
            return request;
        }

        private async Task<RestRequest> CreateSectionRequest(string resource, Section section)
        {
            // Section routes are always GET and have no date segment; filters are added afterwards
            // by the callers.
            RestRequest request = await CreateRestRequest(resource, Method.GET);
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            request.AddUrlSegment("sectionId", section.Id);
            return request;
        }

        /// <summary>
        /// A null Items list gives an empty result.
        /// </summary>
        private async Task<List<MaterialEntryHistoryModel>> GetHistoryAsync(RestRequest request)
        {
            MyHttpResponse<GetMaterialEntriesHistoryResponse> response = await ExecuteTaskAsync<GetMaterialEntriesHistoryResponse>(request);

            var entryHistoryModel = new List<MaterialEntryHistoryModel>();
            // A null Items list gives an empty list, not null, so callers can enumerate the result
            // without checking.
            if (response.Data.Items != null)
            {
                foreach (var item in response.Data.Items)
                {
                    entryHistoryModel.Add(MaterialMapper.Map(new MaterialEntryHistoryModel(), item));
                }
            }
            return entryHistoryModel;
        }

        /// <summary>
        /// Owner suggestions, {"owners":[...]}; Data has no model for them.
        /// </summary>
        private class GetMaterialEntryOwnersResponse
        {
            /// <summary>
            /// JsonConvert, as MyRestClient uses it, matches names case-insensitively, so the
            /// lower-case "owners" key fills this property.
            /// </summary>
            public string[] Owners { get; set; }
        }
    }
}
