/*
 * Wraps the server's plant endpoints for one diary section. Each method builds a request with the
 * inherited CreateRestRequest and fills the route placeholders from the section's project, diary
 * and section ids. Day-scoped routes also get the day, written as yyyy-MM-dd. The request runs
 * through ExecuteTaskAsync, and any result is converted from its response model with PlantMapper.
 * Header, description and entry create, read, update and delete are tied to one day. History, crew
 * and lookup calls cover the section across all days. The class keeps no fields, so calls share no
 * state and may come in any order.
 */
#region Namespaces

using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Plant;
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
    /// Request building and execution come from BaseApiService; this class only chooses routes,
    /// fills them and maps the bodies.
    /// </summary>
    public class PlantApiService : BaseApiService, IPlantApiService
    {
        #region Constructors

        /// <summary>
        /// All dependencies go unchanged to the base class; nothing else is set up here.
        /// </summary>
        public PlantApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter,IMvxLog mvxLog, ConnectivityService  connectivityService, IMvxMessenger messenger) : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        #endregion

        #region IPlantApiService

        public async Task<PlantHeader> GetPlantsAsync(Section section, DateTime date)
        {
            // Each name passed to AddUrlSegment below must match a braced placeholder in this path
            // exactly, including case.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/plants/{sectionId}", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            // The invariant culture writes a four-digit year, two-digit month and two-digit day
            // with hyphens, whatever the device's culture or calendar, so the same day always
            // gives the same route text.
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);

            MyHttpResponse<GetPlantsResponse> plant = await ExecuteTaskAsync<GetPlantsResponse>(request);

            // A header with a null Id counts as no header for this section and day, so callers get
            // NotFoundException instead of an empty PlantHeader. Data and PlantHeader themselves
            // are dereferenced without a check.
            if (plant.Data.PlantHeader.Id == null)
            {
                throw new NotFoundException("PlantHeader.Id==null");
            }

            // The queried section goes to the mapper along with the response header, so the
            // returned header is linked to the section it was fetched for.
            return GalroVan.Data.PlantMapper.Map(new PlantHeader(), plant.Data.PlantHeader, section);            
        }

        public async Task PostHeaderDescriptionAsync(Section section, DateTime date, string description)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/plants/{sectionId}", Method.POST);

            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);

            // Only the description string is sent; the POST goes to the header route itself, not
            // to its entries.
            var body = new HeaderDescriptionRequestModel() { Description = description };

            request.AddJsonBody(body);

            // The response is awaited so failures surface to the caller, but nothing from it is
            // returned.
            _ = await ExecuteTaskAsync(request);
        }

        public async Task<int> PostCreateEntryAsync(Section section, DateTime date, PlantEntry entry)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/plants/{sectionId}/entries", Method.POST);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);

            var bodyCreate = new CreatePlantEntryRequestModel();
            // Map fills the fresh request model from the entry, and its return value is what gets
            // serialised; updates below reuse the same model type.
            var body = PlantMapper.Map(bodyCreate, entry);

            _ = request.AddJsonBody(body);


            // Only the new id is read back. The entry passed in is not changed, so the caller has
            // to keep this id for the routes that read entry.Id.
            MyHttpResponse<IdResponseModel> response = await ExecuteTaskAsync<IdResponseModel>(request);
            return response.Data.Id;            
        }

        public async Task PutUpdateEntryAsync(Section section, DateTime date, PlantEntry entry)
        {
            // The entry is identified only by entry.Id in the path; the body carries the same
            // fields as a create.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/plants/{sectionId}/entries/{id}", Method.PUT);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddUrlSegment("id", entry.Id);

            var bodyCreate = new CreatePlantEntryRequestModel();
            var body = PlantMapper.Map(bodyCreate, entry);

            _ = request.AddJsonBody(body);


            _ = await ExecuteTaskAsync(request);
        }

        public async Task DeleteEntryAsync(Section section, DateTime date, PlantEntry entry)
        {

            // No body is sent; the entry argument supplies nothing but its Id.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/plants/{sectionId}/entries/{id}", Method.DELETE);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddUrlSegment("id", entry.Id);


            _ = await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// retrieves history records for a section entry
        /// </summary>
        /// <returns>The entry history async.</returns>
        /// <param name="section">Section.</param>
        public async Task<List<PlantEntryHistoryModel>> GetEntryHistoryAsync(Section section)
        {
            // This route has no date segment, so history is requested for the section as a whole,
            // not for one day.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/plants/{sectionId}/history", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            _ = request.AddUrlSegment("sectionId", section.Id);


            MyHttpResponse<GetPlantEntriesHistoryResponse> response = await ExecuteTaskAsync<GetPlantEntriesHistoryResponse>(request);


            var entryHistoryModel = new List<PlantEntryHistoryModel>();

            // A null Items collection gives an empty list, so callers never get null from this
            // method.
            if (response.Data.Items != null)
            {
                foreach (var item in response.Data.Items)
                {
                    entryHistoryModel.Add(PlantMapper.Map(new PlantEntryHistoryModel(), item));
                }
            }   

            return entryHistoryModel;
        }

        public async Task<PlantEntry> GetEntryAsync(PlantEntry entry, Section section, DateTime date)
        {           
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/plants/{sectionId}/entries/{id}", Method.GET);
            
            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddUrlSegment("id", entry.Id);
            
            MyHttpResponse<GetPlantEntryResponse> response = await ExecuteTaskAsync<GetPlantEntryResponse>(request);
            PlantEntry entryCall = PlantMapper.Map(new PlantEntry(), response.Data.plantEntry);
            // The header object comes from the argument, replacing whatever the mapper may have
            // set from the response.
            entryCall.Header = entry.Header;
            // Zero, the int default, counts as no header id. For example, an argument with
            // PlantHeaderId 42 keeps 42, while one with 0 gets an id derived from the section id
            // and the day by SectionDateToId.ToInt. Either way, the value mapped from the response
            // is overwritten.
            if (entry.PlantHeaderId != default(int))
            {
                entryCall.PlantHeaderId = entry.PlantHeaderId;
            }
            else
            {
                entryCall.PlantHeaderId = SectionDateToId.ToInt(section.Id, date);
            }

            return entryCall;
        }

        /// <summary>
        /// retrieves history records for a section entry filtered by name
        /// </summary>
        /// <returns>The entry history cache async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="name">Name.</param>
        public async Task<List<PlantEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/plants/{sectionId}/history", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            _ = request.AddUrlSegment("sectionId", section.Id);
            // On a GET, RestSharp sends a GetOrPost parameter as a query-string value, so Name
            // goes out as ?Name=…; otherwise this matches GetEntryHistoryAsync.
            _ = request.AddParameter("Name", name);

            MyHttpResponse<GetPlantEntriesHistoryResponse> response = await ExecuteTaskAsync<GetPlantEntriesHistoryResponse>(request);

            var entryHistoryModel = new List<PlantEntryHistoryModel>();

            if (response.Data.Items != null)
            {
                foreach (var item in response.Data.Items)
                {
                    entryHistoryModel.Add(PlantMapper.Map(new PlantEntryHistoryModel(), item));
                }
            }

            return entryHistoryModel;
        }

        public async Task<List<string>> GetPlantEntryCrewsAsync(Section section, string crew, bool allRecords = false)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/plants/{sectionId}/crews", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            _ = request.AddUrlSegment("sectionId", section.Id);
            _ = request.AddParameter("Crew", crew);

        
            // The c flag is only added when allRecords is true; false leaves it out entirely
            // rather than sending c=False.
            if (allRecords)
            {
                _ = request.AddParameter("c", true);
            }      

            MyHttpResponse<GetPlantEntryCrewsResponse> response = await ExecuteTaskAsync<GetPlantEntryCrewsResponse>(request);


            // The crews are copied into a new list. Unlike the history calls, there is no null
            // check here: a null Crews makes the List constructor throw ArgumentNullException.
            return new List<string>(response.Data.Crews);
        }


        public async Task<PlantEntryLookupsModel> GetLookupsAsync(Section section)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/plants/{sectionId}/lookups", Method.GET);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            _ = request.AddUrlSegment("sectionId", section.Id);


            MyHttpResponse<GetPlantLookupsResponse> response = await ExecuteTaskAsync<GetPlantLookupsResponse>(request);

            // The whole response body, not one property of it, is what the mapper reads.
            return GalroVan.Data.PlantMapper.Map(new PlantEntryLookupsModel(), response.Data);
        }


        #endregion
    }
}
