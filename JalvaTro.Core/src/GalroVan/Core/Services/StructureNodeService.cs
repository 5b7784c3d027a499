/*
 * Loads structure nodes from either the server API or the offline store, choosing by a
 * RequiredDataSource mode that defaults to ServerFirst. Local and Server each use one source only,
 * and Server throws NotConnectedException when offline. LocalFirst falls back to the server only
 * when the local read throws, while ServerFirst picks one source from the current connectivity and
 * never falls back. Only the list method writes server results into the offline store, so single
 * nodes fetched from the server are not cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services;
using JalvaTro.Data;

namespace GalroVan.Core.Services
{
    public class StructureNodeService : IStructureNodeService
    {
        private readonly IStructureNodeApiService StructureNodeApiService;
        private readonly IStructureNodeOfflineService StructureNodeOfflineService;
        private ConnectivityService ConnectivityService;

        public StructureNodeService(
            IStructureNodeApiService structureNodeApiService,
            IStructureNodeOfflineService structureNodeOfflineService,
            ConnectivityService connectivityService)
        {
            StructureNodeApiService = structureNodeApiService;
            StructureNodeOfflineService = structureNodeOfflineService;
            ConnectivityService = connectivityService;
        }

        public async Task<StructureNode> GetStructureNodeAsync(int projectId, int nodeId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            StructureNode result = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Local:
                    // projectId isn't passed to the offline lookup.
                    result = await StructureNodeOfflineService.GetStructureNodeAsync(nodeId);
                    break;
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected(false))
                        throw new NotConnectedException();
                    result = await StructureNodeApiService.GetStructureNodeAsync(projectId, nodeId);
                    break;
                // Only an exception triggers the fallback; whatever the offline store returns,
                // including null, is passed back. The server fallback doesn't check connectivity
                // first, so an offline device reaches the API call anyway.
                case RequiredDataSource.LocalFirst:
                    try
                    {
                        result = await StructureNodeOfflineService.GetStructureNodeAsync(nodeId);
                    }
                    catch
                    {
                        result = await StructureNodeApiService.GetStructureNodeAsync(projectId, nodeId);
                    }
                    break;
                // Connectivity is sampled once; if the server call then fails, its exception
                // propagates instead of falling back to local data.
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected(false))
                    {
                        result = await StructureNodeApiService.GetStructureNodeAsync(projectId, nodeId);
                    }
                    else
                    {
                        result = await StructureNodeOfflineService.GetStructureNodeAsync(nodeId);
                    }
                    break;
            }

            // Stays null if requiredServerData isn't one of the four handled values.
            return result;
        }

        public async Task<List<StructureNode>> GetStructureNodesAsync(int projectId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            List<StructureNode> result = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Local:
                    result = await StructureNodeOfflineService.GetStructureNodesAsync(projectId);
                    break;
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected(false))
                        throw new NotConnectedException();
                    result = await StructureNodeApiService.GetStructureNodesAsync(projectId);
                    // Server results are stored locally after each successful fetch, so later
                    // Local or LocalFirst calls see them; if storing throws, the fetched list is
                    // not returned.
                    await StructureNodeOfflineService.StoreStructureNodesAsync(result);
                    break;
                case RequiredDataSource.LocalFirst:
                    try
                    {
                        result = await StructureNodeOfflineService.GetStructureNodesAsync(projectId);
                    }
                    catch
                    {
                        result = await StructureNodeApiService.GetStructureNodesAsync(projectId);
                        await StructureNodeOfflineService.StoreStructureNodesAsync(result);
                    }
                    break;
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected(false))
                    {
                        result = await StructureNodeApiService.GetStructureNodesAsync(projectId);
                        await StructureNodeOfflineService.StoreStructureNodesAsync(result);
                    }
                    else
                    {
                        result = await StructureNodeOfflineService.GetStructureNodesAsync(projectId);
                    }

                    break;
            }

            return result;
        }
    }
}
