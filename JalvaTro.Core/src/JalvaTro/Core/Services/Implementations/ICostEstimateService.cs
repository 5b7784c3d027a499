/*
 * Declares the same cost-estimate lookup signature as ICostEstimateApiService, taking a diary and
 * a name.
 */
using JalvaTro.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services.Implementations
{
    public interface ICostEstimateService
    {
        Task<List<CostEstimateItem>> GetCostEstimateLookupItemsAsync(Diary diary, string name);
    }
}
