/*
 * Declares the drawing contract that callers use, with a RequiredDataSource choice on each read.
 * It mirrors the offline drawing reads but adds listing by Project, an optional structure node
 * filter and a check on local data.
 */
using GalroVan.Data.Models;

using JalvaTro.Data;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IDrawingService
    {
        /// <summary>
        /// structureNodeId defaults to null, and the source defaults to ServerFirst.
        /// </summary>
        Task<List<DrawingListViewModel>> GetDrawingsAsync(int projectId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, int? structureNodeId = null);

        Task<List<DrawingListViewModel>> GetDrawingsAsync(Project project, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, int? structureNodeId = null);
        Task<Drawing> GetDrawingAsync(int projectId, int drawingId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Tile reads default to RequiredDataSource.Server, while the other reads default to
        /// ServerFirst. This tile lookup also takes the project id, which the offline tile read
        /// does not.
        /// </summary>
        Task<byte[]> GetDrawingTileAsync(int projectId, int drawingId, int index, RequiredDataSource requiredServerData = RequiredDataSource.Server);

        Task<byte[]> GetDrawingPrewiewAsync(int projectId, int drawingId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(Drawing drawing, IDrawingMark[] marks, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(int projectId, int ticketId, IDrawingMark[] marks, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Returns a bool for the given drawing and takes no RequiredDataSource.
        /// </summary>
        Task<bool> HasAllLocalData(Drawing drawing);
    }
}
