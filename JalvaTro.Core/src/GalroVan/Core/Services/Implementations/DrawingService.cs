/*
 * Reads drawings, drawing lists, previews, mark previews and tiles either from the remote API
 * service or from the offline store, depending on the RequiredDataSource each caller passes. Every
 * method switches over the same four modes. Server requires a connection and otherwise throws
 * NotConnectedException. Local reads only the offline store. LocalFirst tries the offline store
 * and falls back to the API when that read throws. ServerFirst uses the API while connected and
 * the offline store when not. Drawings, drawing lists, plain previews and tiles fetched from the
 * API are usually written back to the offline store, so later Local reads can find them; mark
 * previews are never stored. HasAllLocalData runs on top of GetDrawingTileAsync in Local mode.
 */
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class DrawingService : IDrawingService
    {
        private readonly IDrawingApiService DrawingApiService;
        private readonly IDrawingOfflineService DrawingOfflineService;
        /// <summary>
        /// IsConnected is checked once, before the API call in each Server or ServerFirst branch.
        /// Unless a branch catches NotConnectedException itself, a failure of the API call after a
        /// successful check goes straight to the caller with no offline fallback.
        /// </summary>
        private ConnectivityService ConnectivityService;

        public DrawingService(IDrawingApiService drawingApiService, IDrawingOfflineService drawingOfflineService, ConnectivityService connectivityService)
        {
            DrawingApiService = drawingApiService;
            DrawingOfflineService = drawingOfflineService;
            ConnectivityService = connectivityService;
        }

        /// <summary>
        /// Server and ServerFirst (when connected) both store the fetched drawing, so a later Local
        /// call for the same ids reads it back. The default is ServerFirst.
        /// </summary>
        public async Task<Drawing> GetDrawingAsync(int projectId, int drawingId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            Drawing drawing = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    // Server mode never falls back: it fails before contacting the API if there is
                    // no connection.
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();
                    drawing = await DrawingApiService.GetDrawingAsync(projectId, drawingId);
                    await DrawingOfflineService.StoreDrawingAsync(drawing);
                    break;

                case RequiredDataSource.Local:
                    drawing = await DrawingOfflineService.GetDrawingAsync(projectId, drawingId);
                    break;

                case RequiredDataSource.LocalFirst:
                    // A null result from the offline read is returned as is; only an exception, of
                    // any type, triggers the fallback below. No connectivity check is made first,
                    // so when the device is disconnected, whatever the API call throws reaches the
                    // caller.
                    try
                    {
                        drawing = await DrawingOfflineService.GetDrawingAsync(projectId, drawingId);
                    }
                    catch
                    {
                        drawing = await DrawingApiService.GetDrawingAsync(projectId, drawingId);
                        // Caching the fetched drawing means the next LocalFirst call for these ids
                        // is served from the offline store.
                        await DrawingOfflineService.StoreDrawingAsync(drawing);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        drawing = await DrawingApiService.GetDrawingAsync(projectId, drawingId);
                        await DrawingOfflineService.StoreDrawingAsync(drawing);
                    }
                    else
                    {
                        drawing = await DrawingOfflineService.GetDrawingAsync(projectId, drawingId);
                    }
                    break;
            }
            return drawing;
        }

        /// <summary>
        /// Returns the rendered bytes for the drawing with the given marks. No branch writes the
        /// result to the offline store.
        /// </summary>
        public async Task<Byte[]> GetDrawingmarkspreviewPrewiewAsync(Drawing drawing, IDrawingMark[] marks, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            Byte[] data = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();
                    data = await DrawingApiService.GetDrawingmarkspreviewPrewiewAsync(drawing, marks);
                    break;

                case RequiredDataSource.Local:
                    data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(drawing, marks);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(drawing, marks);
                    }
                    catch
                    {
                        data = await DrawingApiService.GetDrawingmarkspreviewPrewiewAsync(drawing, marks);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        data = await DrawingApiService.GetDrawingmarkspreviewPrewiewAsync(drawing, marks);
                        // Only this branch copies the bytes onto the caller's Drawing object.
                        // Every other branch leaves PreviewData as it was.
                        drawing.PreviewData = data;
                    }
                    else
                    {
                        data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(drawing, marks);
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// Unlike the Drawing overload, LocalFirst here treats a null offline result as a miss, and
        /// ServerFirst falls back to the offline store when the API reports NotConnectedException
        /// after the connectivity check passed.
        /// </summary>
        public async Task<Byte[]> GetDrawingmarkspreviewPrewiewAsync(int projectId, int drawingId, IDrawingMark[] marks, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            Byte[] data = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();
                    data = await DrawingApiService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                    break;

                case RequiredDataSource.Local:
                    data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                        // Turning null into an exception sends it to the catch below. For example,
                        // if the offline store returns null for drawing 7,
                        // NotFoundOfflineException is thrown, caught immediately, and the API is
                        // asked instead.
                        if (data == null) throw new NotFoundOfflineException();
                    }
                    catch
                    {
                        data = await DrawingApiService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        try
                        {
                            data = await DrawingApiService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                            Drawing drawing = await this.DrawingApiService.GetDrawingAsync(projectId, drawingId);
                            drawing.PreviewData = data;
                        }
                        catch (NotConnectedException)
                        {
                            // Only NotConnectedException is caught here; any other exception from
                            // the two API calls propagates.
                            data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                        }
                    }
                    else
                    {
                        data = await DrawingOfflineService.GetDrawingmarkspreviewPrewiewAsync(projectId, drawingId, marks);
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// The fetched preview is stored under projectId and drawingId in the Server branch, the
        /// LocalFirst fallback and the connected ServerFirst branch. A later Local read returns it
        /// without contacting the API.
        /// </summary>
        public async Task<Byte[]> GetDrawingPrewiewAsync(int projectId, int drawingId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            Byte[] data = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();
                    data = await DrawingApiService.GetDrawingPrewiewAsync(projectId, drawingId);
                    await this.DrawingOfflineService.StoreDrawingPreviewAsync(projectId, drawingId, data);
                    break;

                case RequiredDataSource.Local:
                    data = await DrawingOfflineService.GetDrawingPrewiewAsync(projectId, drawingId);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await DrawingOfflineService.GetDrawingPrewiewAsync(projectId, drawingId);
                    }
                    catch
                    {
                        data = await DrawingApiService.GetDrawingPrewiewAsync(projectId, drawingId);
                        await this.DrawingOfflineService.StoreDrawingPreviewAsync(projectId, drawingId, data);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        try
                        {
                            data = await DrawingApiService.GetDrawingPrewiewAsync(projectId, drawingId);
                            // Storing happens only after a successful fetch. If the fetch throws
                            // NotConnectedException, nothing is stored and the cached copy is read
                            // instead.
                            await this.DrawingOfflineService.StoreDrawingPreviewAsync(projectId, drawingId, data);
                        }
                        catch (NotConnectedException)
                        {
                            data = await DrawingOfflineService.GetDrawingPrewiewAsync(projectId, drawingId);
                        }
                    }
                    else
                    {
                        data = await DrawingOfflineService.GetDrawingPrewiewAsync(projectId, drawingId);
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// Delegates to the projectId overload, then attaches the full Project object to each
        /// result. A null list is returned untouched.
        /// </summary>
        public async Task<List<DrawingListViewModel>> GetDrawingsAsync(Project project, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, int? structureNodeId = null)
        {
            List<DrawingListViewModel> drawings = await GetDrawingsAsync(project.Id, requiredServerData, structureNodeId);
            if (drawings != null)
            {
                // Each item is cast to Drawing, so an item whose runtime type is not Drawing makes
                // the cast throw InvalidCastException. The loop assigns the same Project instance
                // to every item.
                foreach (DrawingListViewModel item in drawings)
                {
                    ((Drawing)item).Project = project;
                }
            }
            return drawings;
        }

        /// <summary>
        /// structureNodeId is passed only to the API calls. The offline reads receive just
        /// projectId, so this method applies no node filter when reading locally.
        /// </summary>
        public async Task<List<DrawingListViewModel>> GetDrawingsAsync(int projectId, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, int? structureNodeId = null)
        {
            List<DrawingListViewModel> drawings = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();
                    drawings = await DrawingApiService.GetDrawingsAsync(projectId, structureNodeId);
                    // Drawings are stored one at a time. If a store fails partway, the earlier
                    // drawings stay stored and the exception replaces the return value.
                    foreach (var drawing in drawings)
                    {
                        await DrawingOfflineService.StoreDrawingAsync(drawing);
                    }
                    break;

                case RequiredDataSource.Local:
                    drawings = await DrawingOfflineService.GetDrawingsAsync(projectId);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        drawings = await DrawingOfflineService.GetDrawingsAsync(projectId);
                    }
                    catch
                    {
                        drawings = await DrawingApiService.GetDrawingsAsync(projectId, structureNodeId);
                        foreach (var drawing in drawings)
                        {
                            await DrawingOfflineService.StoreDrawingAsync(drawing);
                        }
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        drawings = await DrawingApiService.GetDrawingsAsync(projectId, structureNodeId);
                        foreach (var drawing in drawings)
                        {
                            await DrawingOfflineService.StoreDrawingAsync(drawing);
                        }
                    }
                    else
                    {
                        drawings = await DrawingOfflineService.GetDrawingsAsync(projectId);
                    }
                    break;
            }
            return drawings;
        }

        /// <summary>
        /// Defaults to LocalFirst, unlike the other readers. Offline tiles are keyed by drawingId
        /// and index alone. The Server branch returns the tile without caching it, while the
        /// LocalFirst fallback and ServerFirst do cache it.
        /// </summary>
        public async Task<Byte[]> GetDrawingTileAsync(int projectId, int drawingId, int index, RequiredDataSource requiredServerData = RequiredDataSource.LocalFirst)
        {
            Byte[] data = null;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();
                    data = await DrawingApiService.GetDrawingTileAsync(projectId, drawingId, index);
                    break;

                case RequiredDataSource.Local:
                    data = await DrawingOfflineService.GetDrawingTileAsync(drawingId, index);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await DrawingOfflineService.GetDrawingTileAsync(drawingId, index);
                    }
                    catch
                    {
                        data = await DrawingApiService.GetDrawingTileAsync(projectId, drawingId, index);
                        // Cached so that the next LocalFirst request for this drawingId and index
                        // is answered offline.
                        await DrawingOfflineService.StoreDrawingTileAsync(drawingId, index, data);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        data = await DrawingApiService.GetDrawingTileAsync(projectId, drawingId, index);
                        await DrawingOfflineService.StoreDrawingTileAsync(drawingId, index, data);
                    }
                    else
                    {
                        data = await DrawingOfflineService.GetDrawingTileAsync(drawingId, index);
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// Reports whether every tile of the drawing can be read from the offline store, asking for
        /// each tile in Local mode only, so the API is never contacted.
        /// </summary>
        public async Task<Boolean> HasAllLocalData(Drawing drawing)
        {
            Boolean res = true;
            try
            {
                // For TilesCount 3, tiles 0, 1 and 2 are checked in order. If tile 1 is null or
                // empty, the method returns false without reading tile 2. A TilesCount of 0 or
                // less returns true.
                for (int i = 0; i < drawing.TilesCount; i++)
                {
                    var tile = await GetDrawingTileAsync(drawing.ProjectId, drawing.Id, i, RequiredDataSource.Local);
                    if (tile == null || tile.Length == 0)
                    {
                        res = false;
                        break;
                    }
                }
            }
            catch (NotFoundOfflineException)
            {
                // Only NotFoundOfflineException maps to false; any other exception from the
                // offline store propagates.
                res = false;
            }
            return res;
        }
    }
}
