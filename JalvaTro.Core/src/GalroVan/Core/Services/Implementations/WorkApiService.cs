/*
 * Wraps the server's work endpoints for one diary section. Each method builds a request with the
 * inherited CreateRestRequest and fills the project, diary and section placeholders, plus the day
 * as yyyy-MM-dd for day-scoped routes. The request runs through ExecuteTaskAsync, and WorkMapper
 * converts between request or response models and WorkHeader or WorkEntry. Header, description and
 * entry create, read, update and delete use day routes, while units and lookups cover the section
 * across days. The class keeps no fields, so calls share no state and may come in any order.
 */
#region Namespaces

using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Work;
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
    /// Only chooses routes, fills them and maps models; request creation and execution are
    /// inherited.
    /// </summary>
    public class WorkApiService : BaseApiService, IWorkApiService
    {
        #region Constructors

        public WorkApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {
        }

        #endregion

        #region IWorkApiService

        public async Task<WorkHeader> GetWorksAsync(Section section, DateTime date)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/works/{sectionId}", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            // The invariant culture gives four-digit year, month and day with hyphens regardless
            // of device culture.
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);

            MyHttpResponse<GetWorksResponse> response = await ExecuteTaskAsync<GetWorksResponse>(request);

            // Here the whole header object is tested for null, not its Id as in the plant and
            // weather services. A header that is present with a null Id is therefore still mapped
            // and returned.
            if (response.Data.WorkHeader == null)
            {
                throw new NotFoundException("WorkHeader.Id==null");
            }

            // The section is set on the new header through the initializer before mapping, rather
            // than passed to Map as in the plant service.
            return GalroVan.Data.WorkMapper.Map(new WorkHeader() { Section = section }, response.Data.WorkHeader);
        }

        public async Task<WorkEntry> GetEntryAsync(WorkEntry entry, Section section, DateTime date)
        {            
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/works/{sectionId}/entries/{id}", Method.GET);            
            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddUrlSegment("id", entry.Id);
            
            MyHttpResponse<GetWorkEntryResponse> response = await ExecuteTaskAsync<GetWorkEntryResponse>(request);
            // Null is passed as the mapper's third argument; the header is attached from the
            // argument on the next line.
            WorkEntry entryCall = GalroVan.Data.WorkMapper.Map(new WorkEntry(), response.Data.workEntry, null);

            entryCall.Header = entry.Header;
            // Zero, the int default, means no header id. A non-zero WorkHeaderId on the argument
            // is kept; otherwise one is derived from the section id and the day with
            // SectionDateToId.ToInt. Either way, the mapped value is replaced.
            if (entry.WorkHeaderId != default(int))
            {
                entryCall.WorkHeaderId = entry.WorkHeaderId;
            }
            else
            {
                entryCall.WorkHeaderId = SectionDateToId.ToInt(section.Id, date);
            }

            return entryCall;
        }


        /// <summary>
        /// A description is a small data object that only holds a string. There is no Mapper for it.
        /// </summary>
        /// <returns>The header description async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="description">Description.</param>
        public async Task PostHeaderDescriptionAsync(Section section, DateTime date, string description)
        {
            // Same route as GetWorksAsync, but a POST whose body holds only the description.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/works/{sectionId}", Method.POST);

            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);

            var body = new HeaderDescriptionRequestModel() { Description = description };

            request.AddJsonBody(body);

             // Awaited so errors reach the caller; the response itself is not used.
             _ = await ExecuteTaskAsync(request);
        }

        public async Task<int> PostCreateEntryAsync(Section section, DateTime date, WorkEntry entry)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/works/{sectionId}/entries", Method.POST);            
            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);


            var bodyCreate = new CreateWorkEntryRequestModel();
            // Map's return value, filled from the entry, is the body; updates reuse this model
            // type.
            var body = WorkMapper.Map(bodyCreate, entry);

            _ = request.AddJsonBody(body);


            MyHttpResponse<IdResponseModel> response = await ExecuteTaskAsync<IdResponseModel>(request);
            // Only the server's new id is returned; the entry argument is not changed, so the
            // caller has to keep this id for routes that take entry.Id.
            return response.Data.Id;
        }

        public async Task PutUpdateEntryAsync(Section section, DateTime date, WorkEntry entry)
        {
            // The entry is identified by entry.Id in the path; the body carries the full
            // create-style fields.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/works/{sectionId}/entries/{id}", Method.PUT);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddUrlSegment("id", entry.Id);

            var bodyCreate = new CreateWorkEntryRequestModel();
            var body = WorkMapper.Map(bodyCreate, entry);

            _ = request.AddJsonBody(body);

             _ = await ExecuteTaskAsync(request);
        }

        public async Task DeleteEntryAsync(Section section, DateTime date, WorkEntry entry)
        {
            // No body; the entry only supplies its Id for the path.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/works/{sectionId}/entries/{id}", Method.DELETE);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddUrlSegment("id", entry.Id);


            _ = await ExecuteTaskAsync(request);
        }

        public async Task<List<string>> GetWorkEntryUnitsAsync(Section section, string unit, bool allRecords)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/works/{sectionId}/units", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            _ = request.AddUrlSegment("sectionId", section.Id);
            // On this GET, RestSharp sends Unit as a query-string value.
            _ = request.AddParameter("Unit", unit);

            MyHttpResponse<GetWorkEntryUnitsResponse> response = await ExecuteTaskAsync<GetWorkEntryUnitsResponse>(request);

            // The units are copied into a new list with no null check, so a null Units makes the
            // List constructor throw ArgumentNullException.
            return new List<string>(response.Data.Units);
        }

        public async Task<WorkEntryLookupsModel> GetLookupsAsync(Section section)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/works/{sectionId}/lookups", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            _ = request.AddUrlSegment("sectionId", section.Id);

            MyHttpResponse<GetWorkLookupsResponse> response = await ExecuteTaskAsync<GetWorkLookupsResponse>(request);

            // The mapper reads the whole response body to build the lookups model.
            return GalroVan.Data.WorkMapper.Map(new WorkEntryLookupsModel(), response.Data);
        }

        #endregion
    }
}
