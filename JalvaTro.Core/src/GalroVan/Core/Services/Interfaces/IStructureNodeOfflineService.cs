/*
 * Declares local reads of structure nodes and a bulk store that returns a list of nodes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IStructureNodeOfflineService
    {
        Task<List<StructureNode>> GetStructureNodesAsync(int projectId);

        /// <summary>
        /// Takes only the node id, with no project id, unlike the server lookup.
        /// </summary>
        Task<StructureNode> GetStructureNodeAsync(int nodeId);

        Task<List<StructureNode>> StoreStructureNodesAsync(List<StructureNode> nodes);
    }
}
