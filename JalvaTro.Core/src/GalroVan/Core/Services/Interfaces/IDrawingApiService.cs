/*
 * Declares server calls for project drawings. These list drawings, optionally under one structure
 * node, read a single drawing, fetch one tile by index, and fetch preview images as bytes, either
 * plain, with given marks, or with marks for a ticket id.
 */
using GalroVan.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IDrawingApiService
    {
        Task<List<DrawingListViewModel>> GetDrawingsAsync(int projectId, int? structureNodeId = null);

        Task<Drawing> GetDrawingAsync(int projectId, int drawingId);

        Task<byte[]> GetDrawingTileAsync(int projectId, int drawingId, int index);

        Task<byte[]> GetDrawingPrewiewAsync(int projectId, int drawingId);
        /// <summary>
        /// Each preview overload takes either project and drawing ids or a Drawing object.
        /// </summary>
        Task<byte[]> GetDrawingPrewiewAsync(Drawing drawing);

        Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(Drawing drawing, IDrawingMark[] marks);
        Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(int projectId, int drawingId, IDrawingMark[] marks);

        Task<byte[]> GetDrawingWithMarksPrewiewAsync(int projectId, int ticketId);
    }
}
