/*
 * Local SQLite copy of a drawing. It has the fields of Drawing except the Project reference and
 * the computed tile counts, and it declares ProjectId as a foreign key to ProjectOfflineModel.
 * DrawingMapper converts between it and Drawing, and StructureNodeOfflineModel holds a list of
 * these.
 */
using GalroVan.Data.Models;
using SQLiteNetExtensions.Attributes;
using System;

namespace GalroVan.Data.Models
{
    public class DrawingOfflineModel : BaseOfflineModel
    {
        public DrawingOfflineModel() { }
        /// <summary>
        /// Id is inherited from BaseOfflineModel and is set here with the other fields.
        /// PreviewData, IsDefault and Size stay at their defaults.
        /// </summary>
        public DrawingOfflineModel(Int32 projectId = default(Int32), Int32 id = default(Int32), Int32? structureNodeId = default(Int32?), String caption = default(String), Int32 width = default(Int32), Int32 height = default(Int32), Int32 tileWidth = default(Int32), Int32 tileHeight = default(Int32))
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

        [ForeignKey(typeof(ProjectOfflineModel))]
        public Int32 ProjectId { get; set; }


        public Int32? StructureNodeId { get; set; }

        public String Caption { get; set; }

        public Int32 Width { get; set; }

        public Int32 Height { get; set; }

        public Int32 TileWidth { get; set; }

        public Int32 TileHeight { get; set; }

        public Byte[] PreviewData { get; set; }

        public Boolean IsDefault { get; set; }

        public Int64 Size { get; set; }

    }
}
