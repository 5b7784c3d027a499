/*
 * Declares server reads of a project's structure nodes, either the full list or one node by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IStructureNodeApiService
    {
        Task<List<StructureNode>> GetStructureNodesAsync(int projectId);


        Task<StructureNode> GetStructureNodeAsync(int projectId, int nodeId);
    }
}
