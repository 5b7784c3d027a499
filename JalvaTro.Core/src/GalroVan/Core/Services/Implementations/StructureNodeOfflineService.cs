/*
 * Loads and saves structure nodes in offline storage. Before mapping, each loaded node's offline
 * model is given the drawings whose StructureNodeId matches it, so StructureNodeMapper maps the
 * node together with its drawings. The two repositories are queried separately, with one drawing
 * query per node. Storing writes only the mapped node; drawings are written through
 * DrawingOfflineService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class StructureNodeOfflineService : IStructureNodeOfflineService
    {
        private IStructureNodeRepository Repository { get; set; }

        private IDrawingRepository DrawingRepository { get; set; }

        /// <summary>
        /// Initialize a new instance of the <see cref="StructureNodeOfflineService"/> class.
        /// </summary>
        public StructureNodeOfflineService(IStructureNodeRepository repository, IDrawingRepository drawingRepository)
        {
            Repository = repository;
            DrawingRepository = drawingRepository;
        }

        /// <summary>
        /// Asynchronously gets structure nodes.
        /// </summary>
        /// <param name="projectId">The ID of the project for which to get the structure nodes for.</param>
        public async Task<List<StructureNode>> GetStructureNodesAsync(int projectId)
        {
            var structureNodeOfflines = await Repository.GetListAsync(p => p.ProjectId == projectId);
            // A null result is treated like no nodes and gives an empty list.
            if (structureNodeOfflines == null || structureNodeOfflines.Count == 0)
            {
                return new List<StructureNode>();
            }
            var resultList = new List<StructureNode>();
            // Ordered by Id for a stable list; each node triggers its own drawing query, so ten
            // nodes cost ten extra reads.
            foreach (var node in structureNodeOfflines.OrderBy(o => o.Id))
            {
                // Drawings are filled on the offline node before mapping so the mapper can carry
                // them over.
                node.Drawings = await DrawingRepository.GetListAsync(p => p.StructureNodeId == node.Id);
                resultList.Add(StructureNodeMapper.Map(new StructureNode(), node));
            }

            return resultList;

        }
        public async Task<List<StructureNode>> StoreStructureNodesAsync(List<StructureNode> nodes)
        {
            foreach (var node in nodes)
            {
                // Nodes are inserted one by one in list order, and the caller's list is returned
                // unchanged.
                await Repository.InsertAsync(StructureNodeMapper.Map(new StructureNodeOfflineModel(), node));
            }
            return nodes;
        }

        public async Task<StructureNode> GetStructureNodeAsync(int nodeId)
        {
            var node = await Repository.GetAsync(nodeId);
            // Attaches the node's drawings the same way GetStructureNodesAsync does, for a single
            // node.
            node.Drawings = await DrawingRepository.GetListAsync(p => p.StructureNodeId == node.Id);
            return StructureNodeMapper.Map(new StructureNode(), node);
        }
    }
}
