/*
 * Fetches cost estimate lookup items for a diary and a name from the API service, but only while
 * the connectivity service reports a connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services.Implementations;
using JalvaTro.Data;

namespace JalvaTro.Core.Services
{
    public class CostEstimateService : ICostEstimateService
    {
        private ConnectivityService connectivityService;
        private ICostEstimateApiService apiService;

        public CostEstimateService(ICostEstimateApiService apiService, ConnectivityService connectivityService)
        {
            this.apiService = apiService;
            this.connectivityService = connectivityService;
        }

        public async Task<List<CostEstimateItem>> GetCostEstimateLookupItemsAsync(Diary diary, string name)
        {
            var items = new List<CostEstimateItem>();

            // Offline calls fail fast with NotConnectedException and never reach the API, so the
            // empty list created above is never returned.
            if (!connectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }

            items = await apiService.GetCostEstimateLookupItemsAsync(diary, name);

            return items;
        }
    }
}
