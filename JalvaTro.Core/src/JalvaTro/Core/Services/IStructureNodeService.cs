/*
 * Declares loading a project's structure nodes, either all of them or one by node id, with the
 * data source defaulting to ServerFirst.
 */
using GalroVan.Data;
using JalvaTro.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services
{
    public interface IStructureNodeService
    {
        Task<List<StructureNode>> GetStructureNodesAsync(int projectId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        Task<StructureNode> GetStructureNodeAsync(int projectId, int nodeId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
    }
}
