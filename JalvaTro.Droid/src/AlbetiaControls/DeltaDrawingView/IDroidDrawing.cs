/*
 * Defines the three states a tile request can be in, plus an IDrawing extension that raises async
 * tile requests and tile-loaded events and hands out tiles by index or by x/y position.
 */
using System;
using System.Threading.Tasks;
using GalroVan.Data.Models;

namespace JalvaTro.Droid.AlbetiaControls.DeltaDrawingView
{
    public enum TileRequestState 
    { 
        Loading, 
        Loaded, 
        Invalid 
    }
    public interface IDroidDrawing : IDrawing
    {
        event Func<object, GetTileRequestEventArgs, Task> GetTileRequest;
        event EventHandler<GetTileRequestEventArgs> TileLoaded;
        DrawingViewTile GetTile(int index);
        DrawingViewTile GetTile(int x, int y);
    }
}
