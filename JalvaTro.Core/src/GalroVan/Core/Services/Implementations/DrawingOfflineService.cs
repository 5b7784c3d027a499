/*
 * Keeps drawings, their tile images and their preview images in offline storage through
 * IDrawingRepository, mapping to and from the offline models with DrawingMapper. Single-drawing
 * lookups go through GetDrawingAsync, which throws NotFoundOfflineException when nothing is
 * stored, and the preview readers build on it. When a drawing without a preview is stored, the
 * service first tries to reuse the preview already stored under the same id.
 * StoreDrawingPreviewAsync sets a preview only when the stored drawing has none, so an existing
 * preview is kept.
 */
using System;
using System.Collections.Generic;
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
    public class DrawingOfflineService : IDrawingOfflineService
    {
        private IDrawingRepository Repository { get; set; }

        /// <summary>
        /// Initialize a new instance of the <see cref="DrawingOfflineService"/> class.
        /// </summary>
        public DrawingOfflineService(IDrawingRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        ///  Asynchronously get drawings
        /// </summary>
        /// <param name="projectId">The ID of the project for which to get the drawings</param>
        public async Task<List<DrawingListViewModel>> GetDrawingsAsync(int projectId)
        {
            var drawingOffline = await Repository.GetDrawingsListAsync(projectId);
            var resultList = new List<DrawingListViewModel>();
            // One DrawingListViewModel is produced per stored entry, in the repository's order.
            foreach (var item in drawingOffline)
            {
                resultList.Add(DrawingMapper.Map(new DrawingListViewModel(), item));
            }
            return resultList;
        }

        /// <summary>
        /// Get drawing by ID
        /// </summary>
        public async Task<Drawing> GetDrawingAsync(int projectId, int drawingId)
        {
            var drawing = await Repository.GetAsync(drawingId);
            // A missing drawing becomes NotFoundOfflineException, which the preview methods and
            // StoreDrawingAsync rely on to detect a miss.
            if (drawing == null)
                throw new NotFoundOfflineException();
            return DrawingMapper.Map(new Drawing(), drawing);

        }
       
        /// <summary>
        /// Asynchronously gets the tiles of drawing
        /// </summary>
        public async Task<byte[]> GetDrawingTileAsync(int drawingId, int index)
        {
            // The tile bytes come straight from the repository, keyed by drawing id and tile
            // index, with no not-found check here.
            return await Repository.GetDrawingTileAsync(drawingId, index);
        }

        public async Task<byte[]> GetDrawingPrewiewAsync(int projectId, int drawingId)
        {
            var drawing = await GetDrawingAsync(projectId, drawingId);
            // Only a null preview counts as missing; an empty array is returned as is.
            if (drawing == null || drawing.PreviewData == null)
                throw new NotFoundOfflineException();
            return drawing.PreviewData;
        }

        

        public async Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(Drawing drawing, IDrawingMark[] marks)
        {
            return await GetDrawingmarkspreviewPrewiewAsync(drawing.ProjectId, drawing.Id, marks);
        }

        public async Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(int projectId, int drawingId, IDrawingMark[] marks)
        {
            var drawing = await GetDrawingAsync(projectId, drawingId);
            if (drawing == null)
                throw new NotFoundOfflineException();
            return drawing.PreviewData;
        }

        public async Task<Drawing> StoreDrawingAsync(Drawing drawing)
        {
            // When the incoming drawing lacks a preview, the stored one for the same id is read
            // back so the insert keeps it; if no drawing is stored yet, the exception is swallowed
            // and the insert goes ahead without a preview.
            if (drawing.PreviewData == null)
            {
                try
                {
                    drawing.PreviewData = await GetDrawingPrewiewAsync(drawing.ProjectId, drawing.Id);
                }
                catch { }
            }

            await Repository.InsertAsync(DrawingMapper.Map(new DrawingOfflineModel(), drawing));
            return drawing;
        }

        public async Task<int> StoreDrawingTileAsync(int drawingId, int index, byte[] data)
        {
            // Returns the repository's insert result for the tile record.
            return await Repository.InsertTileAsync(
                new DrawingTileOfflineModel
                {
                    DrawingId = drawingId,
                    TileIndex = index,
                    Data = data
                }
            );
        }

        public async Task<int> DeleteDrawingAsync(Drawing drawing)
        {
            return await Repository.DeleteAsync(
                DrawingMapper.Map(new DrawingOfflineModel(), drawing)
            );
        }
        public async Task StoreDrawingPreviewAsync(int projectId, int drawingId, byte[] data)
        {
            try
            {
                var drawing = await GetDrawingAsync(projectId, drawingId);
                // Only a drawing without a preview is updated, so a stored preview is never
                // replaced; any failure, including no stored drawing, is swallowed and nothing is
                // written.
                if (drawing.PreviewData == null)
                {
                    drawing.PreviewData = data;
                    // StoreDrawingAsync sees a non-null preview here, so it skips its own preview
                    // lookup and inserts directly.
                    await StoreDrawingAsync(drawing);
                }
            }
            catch { }
        }
    }
}
