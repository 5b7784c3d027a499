/*
 * Declares domain reads for callers: one domain by id or all domains.
 */
using GalroVan.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IDomainService
    {
        Task<Domain> GetDomainAsync(int id);

        Task<List<Domain>> GetDomainsAsync();
    }
}
