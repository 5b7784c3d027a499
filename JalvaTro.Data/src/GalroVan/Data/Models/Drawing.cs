/*
 * Represents a project drawing that is cut into a grid of tiles. The tile counts are derived from
 * the pixel size and the tile size, and they round up so that partial edge tiles are counted.
 * DrawingListViewModel adds a structure node name and a ticket count for list display.
 */
using System;

namespace GalroVan.Data.Models
{
    public class Drawing : BaseModel, IDrawing
    {
        public Drawing() { }
        public Drawing(Int32 projectId = default(Int32), Int32 id = default(Int32), Int32? structureNodeId = default(Int32?), String caption = default(String), Int32 width = default(Int32), Int32 height = default(Int32), Int32 tileWidth = default(Int32), Int32 tileHeight = default(Int32))
        {
            ProjectId = projectId;
            Id = id;
            StructureNodeId = structureNodeId;
            Caption = caption;
            Width = width;
            Height = height;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
        }

        public Int32 ProjectId { get; set; }

        public JalvaTro.Data.Project Project { get; set; }

        public Int32? StructureNodeId { get; set; }

        public String Caption { get; set; }

        public Int32 Width { get; set; }

        public Int32 Height { get; set; }

        public Int32 TileWidth { get; set; }

        public Int32 TileHeight { get; set; }

        public Int64 Size { get; set; }

        /// <summary>
        /// Rounds up: Width 1000 with TileWidth 256 gives 3.90625, so 4 tiles. The division is done
        /// in decimal, so a TileWidth of 0 throws DivideByZeroException.
        /// </summary>
        public Int32 XTilesCount => (Int32)Math.Ceiling((Decimal)Width / (Decimal)TileWidth);

        public Int32 YTilesCount => (Int32)Math.Ceiling((Decimal)Height / (Decimal)TileHeight);

        public Int32 TilesCount => XTilesCount * YTilesCount;

        public Byte[] PreviewData { get; set; }

        public Boolean IsDefault { get; set; }
    }

    public class DrawingListViewModel : Drawing
    {
        public string StructureNodeFullName { get; set; }
        public int TicketsCount { get; set; }
    }
}
