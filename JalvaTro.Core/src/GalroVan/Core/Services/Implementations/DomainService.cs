/*
 * Provides domain data. Domain lists come only from the API, while single domains come from the
 * API when connected and from the offline store otherwise. Connectivity is checked on every call,
 * and an online single lookup also stores its result locally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;

namespace GalroVan.Core.Services.Implementations
{
    public class DomainService : IDomainService
    {
        private readonly IDomainApiService apiService;
        private readonly IDomainOfflineService offlineService;
        private ConnectivityService ConnectivityService;

        public DomainService(IDomainApiService domainApiService, IDomainOfflineService offlineService, ConnectivityService connectivityService)
        {
            this.apiService = domainApiService;
            this.offlineService = offlineService;
            ConnectivityService = connectivityService;
        }
        /// <summary>
        /// Lists require a connection, and nothing is cached.
        /// </summary>
        public async Task<List<Domain>> GetDomainsAsync()
        {
            List<Domain> result = null;
            if (!ConnectivityService.IsConnected())
            {
                throw new NotConnectedException();
            }
            result = await apiService.GetDomainsAsync();
            return result;
            
        }

        /// <summary>
        /// Offline, any exception from the store is swallowed and null is returned, so callers must
        /// handle a missing domain.
        /// </summary>
        public async Task<Domain> GetDomainAsync(int id)
        {
            Domain result = null;
            if (!ConnectivityService.IsConnected())
            {
                try {

                    result = await offlineService.GetDomainAsync(id);
                }
                catch(Exception)
                {}
                
            }
            else
            {
                result = await apiService.GetDomainAsync(id);
                await offlineService.StoreDomainAsync(result);
            }
            return result;

        }
    }
}
