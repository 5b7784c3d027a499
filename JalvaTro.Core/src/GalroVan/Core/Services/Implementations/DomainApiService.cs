/*
 * Fetches domains and their invoices from REST endpoints through the BaseApiService helpers. Each
 * method builds a request with CreateRestRequest, fills URL placeholders with AddUrlSegment,
 * awaits ExecuteTaskAsync and reads response.Data. Domain DTOs are mapped with DomainMapper into
 * new Domain objects, and nothing is cached.
 */
using GalroVan.Core.Rest;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Domain;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class DomainApiService : BaseApiService, IDomainApiService
    {
        public DomainApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter,
                                IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) 
            : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        public async Task<List<Domain>> GetDomainsAsync()
        {
            var request = await CreateRestRequest("/api/domains", Method.GET);
            var response = await ExecuteTaskAsync<GetDomainsResponse>(request);

            var items = new List<Domain>();
            // Each DTO is mapped into a fresh Domain; an empty Items list yields an empty list.
            foreach (var item in response.Data.Items)
                items.Add(DomainMapper.Map(new Domain(), item));

            return items;
        }

		/// <summary>
		/// The invoice array is returned exactly as deserialized, with no mapping step.
		/// </summary>
		public async Task<InvoiceViewModel[]> GetApiDomainsByDomainIdInvoicesAsync(int domainId)
		{
			var request = await CreateRestRequest("/api/domains/{domainId}/invoices", Method.GET);
			// The segment name must match the {domainId} placeholder, or the literal placeholder
			// would remain in the route.
			request.AddUrlSegment("domainId", domainId);
			var response = await ExecuteTaskAsync<GetDomainInvoicesResponse>(request);
			return response.Data.Items;
		}

		public async Task<Domain> GetDomainAsync(int id)
        {
            var request = await CreateRestRequest("/api/domains/{id}", Method.GET);
            request.AddUrlSegment("id", id);
            var response = await ExecuteTaskAsync<GetDomainResponse>(request);

            // The single-domain response nests its DTO under Data.Domain, unlike the list
            // response, which uses Data.Items.
            return DomainMapper.Map(new Domain(), response.Data.Domain);
        }
    }
}
