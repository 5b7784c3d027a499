/*
 * Declares fetching cost-estimate lookup items for a given diary and name.
 */
using JalvaTro.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services.Implementations
{
    public interface ICostEstimateApiService
    {
        Task<List<CostEstimateItem>> GetCostEstimateLookupItemsAsync(Diary diary, string name);
    }
}
