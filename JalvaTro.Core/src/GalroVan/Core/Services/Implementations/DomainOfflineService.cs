/*
 * Loads and saves Domain records in offline storage through IDomainRepository, mapping between
 * Domain and DomainOfflineModel with DomainMapper in each direction.
 */
using System;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.OfflineDataProvider.Repository;
using JalvaTro.Data;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.DataProvider;
using GalroVan.Data.Models;
using GalroVan.Data;

namespace GalroVan.Core.Services.Implementations
{
    public class DomainOfflineService : IDomainOfflineService
    {
        private IDomainRepository repository { get; set; }
        public DomainOfflineService(IDomainRepository repository)
        {
            this.repository = repository;
        }

        public async Task<Domain> GetDomainAsync(int id)
        {
            var dm = await repository.GetAsync(id);
            return DomainMapper.Map(new Domain(), dm);
        }

        public async Task<Domain> StoreDomainAsync(Domain domain)
        {
            await repository.InsertAsync(DomainMapper.Map(new DomainOfflineModel(), domain));
            // Returns the caller's Domain unchanged; only the freshly mapped copy is written, so
            // changes made to that copy during insert do not show up here.
            return domain;
        }
    }
}
