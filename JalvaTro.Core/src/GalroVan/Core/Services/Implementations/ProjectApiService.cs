/*
 * Loads projects, project pictures, other-entry categories and invoices from REST endpoints, and
 * posts mobile payment receipts. Both project reads accept an optional changesSince, sent as
 * ChangesSince in a fixed invariant format. Each project they return is stamped with
 * ServerResponseDateTime, taken from the HTTP Date header or, if the header is missing, from the
 * device's current UTC time. Category DTOs are mapped with OtherMapper onto objects already linked
 * to the given project.
 */
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using JalvaTro.Data.Models.Project;
using JalvaTro.Data.Models.Domain;

namespace GalroVan.Core.Services.Implementations
{
    public class ProjectApiService : BaseApiService, IProjectApiService
    {
        public ProjectApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter,
                                 IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) 
            : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        public async Task<JalvaTro.Data.Project> GetProjectAsync(int id, DateTime? changesSince = null)
        {
            var request = await CreateRestRequest("api/projects/{id}", Method.GET);
            request.AddUrlSegment("id", id);

            if (changesSince != null)
            {
                // Invariant culture keeps digits and separators the same on every device locale.
                // The value is sent without a time zone and without conversion, so it goes out as
                // whatever clock the DateTime already holds.
                request.AddParameter("ChangesSince", changesSince.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            }

            var response = await ExecuteTaskAsync<GetProjectResponse>(request);

            var project = ProjectMapper.Map(new JalvaTro.Data.Project(), response.Data.Project);

            // Date is a nullable DateTimeOffset; UtcDateTime converts it to UTC, and without the
            // header the device clock is used instead.
            project.ServerResponseDateTime = response.Response.Headers.Date?.UtcDateTime ?? DateTimeOffset.UtcNow.UtcDateTime;

            return project;
        }

        public async Task<List<JalvaTro.Data.Project>> GetProjectsAsync(string sort = "", bool desc = false, DateTime? changesSince = null)
        {
            var request = await CreateRestRequest("api/projects", Method.GET);

            // Only a sort other than "" is sent. A null sort is not equal to "", so it passes this
            // check.
            if (sort != "")
            {
                request.AddParameter("sort", sort);
            }

            // desc is sent only when true; false is expressed by leaving the parameter out.
            if (desc != false)
            {
                request.AddParameter("desc", desc);

            }
            if (changesSince != null)
            {
                request.AddParameter("ChangesSince", changesSince.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            }

            var response = await ExecuteTaskAsync<GetProjectsResponse>(request);

            // One timestamp is taken per response and shared by every project in the list.
            var responseDateTime = response.Response.Headers.Date ?? DateTimeOffset.UtcNow;

            var items = new List<JalvaTro.Data.Project>();
            foreach (var item in response.Data.Items)
            {
                var project = ProjectMapper.Map(new JalvaTro.Data.Project(), item);
                project.ServerResponseDateTime = responseDateTime.UtcDateTime;

                items.Add(project);
            }

            return items;
        }

        public async Task<byte[]> GetProjectPrewiewAsync(int projectId, bool preview)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/picture", Method.GET);
            request.OnBeforeDeserialization = resp =>
            {
                resp.ContentType = "application/json";
            };

            // The request carries only the projectId segment, and the raw picture bytes are read
            // from the body.
            request.AddUrlSegment("projectId", projectId);

            var response = await ExecuteTaskAsync(request);
            return response.Response.Content.ReadAsByteArrayAsync().Result;
        }

        public async Task<List<OtherEntryCategory>> GetOtherEntriesCategoriesAsync(JalvaTro.Data.Project project)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/other-entry-categories", Method.GET);
            request.AddUrlSegment("projectId", project.Id);
            var response = await ExecuteTaskAsync<GetOtherEntryCategoriesResponse>(request);

            var items = new List<OtherEntryCategory>();
            // Categories are nested one level deeper, under Data.categories.Items. Each one is
            // mapped onto an object whose Project is already set to the passed project.
            foreach (var item in response.Data.categories.Items)
            {
                var otherEntryCategory = OtherMapper.Map(new OtherEntryCategory() { Project = project }, item);
                items.Add(otherEntryCategory);
            }
            return items;
        }

		public async Task<InvoiceViewModel[]> GetProjectInvoicesAsync(int projectId)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/invoices", Method.GET);
			request.AddUrlSegment("projectId", projectId);
			var response = await ExecuteTaskAsync<GetProjectInvoicesResponse>(request);
			// The invoice array is returned as deserialized, without mapping.
			return response.Data.Items;
		}

		public async Task PostMobilePaymentAsync(int projectId, int id, string token)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/invoices/{id}/mobile-payment", Method.POST);
			request.AddUrlSegment("projectId", projectId);
			request.AddUrlSegment("id", id);

			var requestModel = new MobilePaymentRequestModel
			{
				ReceiptData = token
			};
			// The receipt token travels as ReceiptData in the JSON body, while the route carries
			// projectId and the invoice id.
			request.AddJsonBody(requestModel);
			// The response is not read, so the call's outcome surfaces only through what
			// ExecuteTaskAsync does on failure.
			await ExecuteTaskAsync(request);
		}
    }
}
