/*
 * Wraps the server's labour endpoints for one diary section. It reads and describes a day's labour
 * header; creates, updates, reads and deletes entries; and fetches history, profession
 * suggestions, lookups and an import. Each method builds a route from the section's
 * Diary.ProjectId, Diary.Id and Id, and day-scoped routes also carry the date as a yyyy-MM-dd
 * segment. Requests run through the base service's ExecuteTaskAsync, and LabourMapper turns
 * replies into app models. The class keeps no fields, so calls share no state; entry-level calls
 * put the entry's Id in the route.
 */
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using JalvaTro.Data;
using GalroVan.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Labour;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
	public class LabourApiService : BaseApiService, ILabourApiService
	{
		public LabourApiService(
			JalvaTro.Core.ApiService.Auth.IAuthenticationService authenticationService,
			IMyRestClient restClient,
			IMvxJsonConverter jsonConverter,
			IMvxLog mvxLog,
			ConnectivityService connectivityService,
			IMvxMessenger messenger)
			: base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
		{
		}

		public async Task<LabourHeader> GetLaboursAsync(Section section, DateTime date)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}");
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			// Invariant culture keeps the segment in the Gregorian calendar whatever culture the
			// device uses. The pattern gives a four-digit year, then a two-digit month and day,
			// joined by hyphens.
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			var response = await ExecuteTaskAsync<GetLaboursResponse>(request);

			// A reply without a header id is reported as a NotFoundException rather than returned
			// as an empty header.
			if (!response.Data.LabourHeader.Id.HasValue)
			{
				throw new JalvaTro.Core.ApiService.NotFoundException("LabourHeader.Id==null");
			}
			// The section is handed to the mapper along with the reply data, and a fresh
			// LabourHeader is filled and returned.
			return LabourMapper.Map(new LabourHeader(), response.Data.LabourHeader, section);
		}

		public async Task PostHeaderDescriptionAsync(Section section, DateTime date, string description)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}", Method.POST);
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			var requestModel = new HeaderDescriptionRequestModel()
			{
				Description = description
			};
			// Only the description is sent, as a JSON body, to the same route that GetLaboursAsync
			// reads.
			request.AddJsonBody(requestModel);
			await ExecuteTaskAsync(request);
		}

		public async Task<int> PostCreateEntryAsync(Section section, DateTime date, LabourEntry entry)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}/entries", Method.POST);
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			// The entry is mapped into the create model; PutUpdateEntryAsync reuses this model for
			// updates.
			var requestModel = LabourMapper.Map(new CreateLabourEntryRequestModel(), entry);
			request.AddJsonBody(requestModel);
			var response = await ExecuteTaskAsync<IdResponseModel>(request);

			// Returns the server-assigned id of the new entry, read through IdResponseModel.
			return response.Data.Id;
		}
		public async Task PutUpdateEntryAsync(Section section, DateTime date, LabourEntry entry)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}/entries/{id}", Method.PUT);
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			// The entry's own Id picks the record, and the body carries the full mapped entry.
			request.AddUrlSegment("id", entry.Id);
			var requestModel = LabourMapper.Map(new CreateLabourEntryRequestModel(), entry);
			request.AddJsonBody(requestModel);
			await ExecuteTaskAsync(request);
		}

		public async Task DeleteEntryAsync(Section section, DateTime date, LabourEntry entry)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}/entries/{id}", Method.DELETE);
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			request.AddUrlSegment("id", entry.Id);
			await ExecuteTaskAsync(request);
		}


		public async Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/labours/{sectionId}/history");
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			request.AddUrlSegment("sectionId", section.Id);

			var response = await ExecuteTaskAsync<GetLabourEntriesHistoryResponse>(request);
			var entries = new List<LabourEntryHistoryModel>();
			// A reply with no Items list yields an empty list rather than null.
			if (response.Data.Items != null)
			{
				foreach (var item in response.Data.Items)
				{
					entries.Add(LabourMapper.Map(new LabourEntryHistoryModel(), item));
				}
			}
			return entries;
		}
		public async Task<LabourEntry> GetEntryAsync(LabourEntry entry, Section section, DateTime date)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}/entries/{id}");
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			request.AddUrlSegment("id", entry.Id);
			var response = await ExecuteTaskAsync<GetLabourEntryResponse>(request);
			// The reply carries only the entry, so the header reference is copied from the entry
			// that was passed in.
			var item = LabourMapper.Map(new LabourEntry(), response.Data.labourEntry);
			item.Header = entry.Header;
			// A nonzero LabourHeaderId on the passed entry is kept. Zero means unset, and the id
			// is then derived from the section id and date by SectionDateToId.ToInt.
			if (entry.LabourHeaderId != 0)
			{
				item.LabourHeaderId = entry.LabourHeaderId;
			}
			else
			{
				item.LabourHeaderId = SectionDateToId.ToInt(section.Id, date);
			}
			return item;
		}
		public async Task<List<LabourEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name)
		{
			// Uses the same history route as GetEntryHistoryAsync, but also sends the Name
			// parameter below; replies are mapped the same way.
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/labours/{sectionId}/history");
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			request.AddUrlSegment("sectionId", section.Id);
			request.AddParameter("Name", name);

			var response = await ExecuteTaskAsync<GetLabourEntriesHistoryResponse>(request);
			var entries = new List<LabourEntryHistoryModel>();
			if (response.Data.Items != null)
			{
				foreach (var item in response.Data.Items)
				{
					entries.Add(LabourMapper.Map(new LabourEntryHistoryModel(), item));
				}
			}
			return entries;
		}

		public async Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords = false)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/labours/{sectionId}/professions");
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			request.AddUrlSegment("sectionId", section.Id);
			request.AddParameter("Profession", profession);
			// The c parameter is added only when allRecords is true. With false, the request
			// carries just the profession text.
			if (allRecords)
			{
				request.AddParameter("c", allRecords);
			}

			var response = await ExecuteTaskAsync<GetLabourEntryProfessionsResponse>(request);
			// Copies the returned professions into a new list.
			var entries = new List<string>(response.Data.Professions);
			return entries;
		}

		public async Task<LabourEntryLookupsModel> GetLookupsAsync(Section section)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/labours/{sectionId}/lookups");
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			request.AddUrlSegment("sectionId", section.Id);

			var response = await ExecuteTaskAsync<GetLabourLookupsResponse>(request);
			// The whole reply is mapped, rather than one nested member as in the other calls.
			return LabourMapper.Map(new LabourEntryLookupsModel(), response.Data);
		}

		public async Task<int> PostImportConvisionAsync(Section section, DateTime date)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/labours/{sectionId}/convision-import", Method.POST);
			request.AddUrlSegment("projectId", section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", section.Diary.Id);
			var dateFormat = "yyyy-MM-dd";
			request.AddUrlSegment("date", date.ToString(dateFormat, CultureInfo.InvariantCulture));
			request.AddUrlSegment("sectionId", section.Id);
			// An empty request model is sent as the JSON body; the route and date alone identify
			// what to import.
			var requestModel = new ImportConVisionLabourEntriesRequestModel();
			request.AddJsonBody(requestModel);
			var response = await ExecuteTaskAsync<ImportConVisionLabourEntriesResponseModel>(request);

			// The result is the server's count of imported records, not an id.
			return response.Data.ImportedRecordsCount;
		}

	}
}
