/*
 * Declares server reads of domains: the full list and a single domain by id.
 */
using GalroVan.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IDomainApiService
    {
        Task<List<Domain>> GetDomainsAsync();

        Task<Domain> GetDomainAsync(int id);
    }
}
