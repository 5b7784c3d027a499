namespace GalroVan.Data.Models
{
    /// <summary>
    /// Common drawing interface
    /// </summary>
    public interface IDrawing
    {
        /// <summary>
        /// Height in pixels
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Height of tile in pixels
        /// </summary>
        int TileHeight { get; set; }

        /// <summary>
        /// Width of tile in pixels
        /// </summary>
        int TileWidth { get; set; }

        /// <summary>
        /// Width in pixels
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Count of tiles in X axis.
        /// </summary>
        int XTilesCount { get; }

        /// <summary>
        /// Count of tiles in Y axis.
        /// </summary>
        int YTilesCount { get; }

        /// <summary>
        /// Total count of tiles
        /// </summary>
        int TilesCount { get; }
    }
}
