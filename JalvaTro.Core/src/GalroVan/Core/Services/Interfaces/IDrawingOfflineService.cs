/*
 * Declares the local-storage side of drawing access. It reads drawing lists, drawing records,
 * numbered tiles and preview images by project and drawing ids, and it stores or deletes them. The
 * drawing and tile store methods return values, while the preview store returns only a Task.
 */
using GalroVan.Data.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IDrawingOfflineService
    {
        Task<List<DrawingListViewModel>> GetDrawingsAsync(int projectId);

        Task<Drawing> GetDrawingAsync(int projectId, int drawingId);

        Task<byte[]> GetDrawingTileAsync(int drawingId, int index);

        Task<byte[]> GetDrawingPrewiewAsync(int projectId, int drawingId);
        Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(Drawing drawing, IDrawingMark[] marks);

        Task<Drawing> StoreDrawingAsync(Drawing drawing);

        /// <summary>
        /// Tiles are addressed by drawing id and index alone, with no project id, unlike previews.
        /// </summary>
        Task<int> StoreDrawingTileAsync(int drawingId, int index, byte[] data);

        Task<int> DeleteDrawingAsync(Drawing drawing);
        Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(int projectId, int drawingId, IDrawingMark[] marks);
        Task StoreDrawingPreviewAsync(int projectId, int drawingId, byte[] data);
    }
}
