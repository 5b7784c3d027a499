/*
 * Fetches the cost estimate items of one diary from the server, optionally filtered by name, and
 * maps the reply into domain items. The base service supplies request creation, execution and the
 * shared dependencies. The constructor only passes its arguments through.
 */
using GalroVan.Core.Rest.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services.Implementations
{
    public class CostEstimateApiService : BaseApiService, ICostEstimateApiService
    {
        public CostEstimateApiService(IAuthenticationService authenticationService,
            IMyRestClient restClient,
            IMvxJsonConverter jsonConverter,
            IMvxLog mvxLog,
            ConnectivityService connectivityService,
            IMvxMessenger messenger) :

            base(authenticationService,
                restClient,
                jsonConverter,
                mvxLog,
                connectivityService,
                messenger)
        {
        }

        public async Task<List<CostEstimateItem>> GetCostEstimateLookupItemsAsync(Diary diary, string name)
        {
            // The doubled braces yield the literal placeholders {projectId} and {diaryId}, which
            // the URL segments below fill in.
            var restRequest = await CreateRestRequest($"/api/projects/{{projectId}}/diaries/{{diaryId}}/cost-estimate-items/find", Method.GET);
            restRequest.AddUrlSegment("projectId", diary.ProjectId);
            restRequest.AddUrlSegment("diaryId", diary.Id);
            // A null or empty name adds no name parameter, so the server is not asked to narrow by
            // name.
            if (!string.IsNullOrEmpty(name))
            {
                restRequest.AddParameter("name", name);
            }

            var response = await ExecuteTaskAsync<GetCostEstimateItemsResponse>(restRequest);
            // The mapper gets a new empty list together with the response data.
            return CostEstimateMapper.Map(new List<CostEstimateItem>(), response.Data);
        }
    }
}
