/*
 * Declares async offline storage for drawings on top of the generic repository: reading a tile's
 * bytes by drawing id and index, inserting a tile, and listing drawings for a project id.
 */
using GalroVan.Data.Models;
using JalvaTro.Core.DataProvider;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.OfflineDataProvider.Repository
{
    public interface IDrawingRepository : IRepositoryAsync<DrawingOfflineModel>
    {
        Task<byte[]> GetDrawingTileAsync(int drawingId, int index);
        Task<int> InsertTileAsync(DrawingTileOfflineModel tile);
        Task<List<DrawingOfflineModel>> GetDrawingsListAsync(int projectId);
    }
}
