/*
 * Reads a project's structure nodes, one by id or all as a list, from REST endpoints via
 * BaseApiService. Each DTO is mapped with StructureNodeMapper into a new StructureNode.
 */
using GalroVan.Core.Rest;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class StructureNodeApiService : BaseApiService, IStructureNodeApiService
    {
        public StructureNodeApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter,
                                       IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) 
            : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        public async Task<StructureNode> GetStructureNodeAsync(int projectId, int nodeId)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/structure-nodes/{id}", Method.GET);
            request.AddUrlSegment("projectId", projectId);
            // nodeId fills the {id} placeholder, not a placeholder named after the node.
            request.AddUrlSegment("id", nodeId);

            var response = await ExecuteTaskAsync<StructureNodeResponseModel>(request);

            // The single-node response is mapped from response.Data itself, whereas the list
            // response keeps its DTOs under Data.Items.
            return StructureNodeMapper.Map(new StructureNode(), response.Data);
        }

        public async Task<List<StructureNode>> GetStructureNodesAsync(int projectId)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/structure-nodes", Method.GET);
            request.AddUrlSegment("projectId", projectId);

            var response = await ExecuteTaskAsync<GetStructureNodesResponse>(request);

            var items = new List<StructureNode>();
            // Each item gets its own new StructureNode; an empty Items list gives an empty result.
            foreach (var item in response.Data.Items)
                items.Add(StructureNodeMapper.Map(new StructureNode(), item));

            return items;
        }
    }
}
