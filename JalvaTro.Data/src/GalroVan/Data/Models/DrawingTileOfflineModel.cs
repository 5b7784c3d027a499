/*
 * SQLite row holding the bytes of one drawing tile, identified by DrawingId and TileIndex.
 */
using SQLiteNetExtensions.Attributes;

namespace GalroVan.Data.Models
{
    public class DrawingTileOfflineModel
    {
        [ForeignKey(typeof(DrawingOfflineModel))]
        public int DrawingId { get; set; }
        public int TileIndex { get; set; }
        public byte[] Data { get; set; }
    }
}
