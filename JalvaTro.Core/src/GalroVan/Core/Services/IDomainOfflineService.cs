/*
 * Declares local storage of domains: reading one by id and storing one.
 */
using GalroVan.Data;
using System.Threading.Tasks;

namespace GalroVan.Core.Services
{
    public interface IDomainOfflineService
    {
        Task<Domain> GetDomainAsync(int id);

        Task<Domain> StoreDomainAsync(Domain domain);
    }
}
