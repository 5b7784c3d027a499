/*
 * JSON shapes for drawings as the server returns them. DrawingResponseModel maps the camelCase
 * keys of one drawing, and DrawingListResponseModel adds the structure node full name and ticket
 * count used in list replies. Unlike Drawing, Id is nullable here, so a reply without an "id" key
 * leaves it null.
 */
using  Newtonsoft.Json;
using System;

namespace GalroVan.Data.Models
{
    public class DrawingResponseModel
    {
        public DrawingResponseModel() {
        }
        /// <summary>
        /// Unlike the Drawing constructors, this one also takes isDefault. Size is never set here
        /// and stays 0 unless it is deserialized.
        /// </summary>
        public DrawingResponseModel(Int32 projectId = default(Int32), Int32 id = default(Int32), Int32? structureNodeId = default(Int32?), String caption = default(String), Int32 width = default(Int32), Int32 height = default(Int32), Int32 tileWidth = default(Int32), Int32 tileHeight = default(Int32), Boolean isDefault = default(Boolean))
        {
            ProjectId = projectId;
            Id = id;
            StructureNodeId = structureNodeId;
            Caption = caption;
            Width = width;
            Height = height;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            IsDefault = isDefault;
        }

        [JsonProperty(PropertyName = "projectId")]
        public Int32 ProjectId { get; set; }


        [JsonProperty(PropertyName = "id")]
        public Int32? Id { get; set; }


        [JsonProperty(PropertyName = "structureNodeId")]
        public Int32? StructureNodeId { get; set; }


        [JsonProperty(PropertyName = "caption")]
        public String Caption { get; set; }


        [JsonProperty(PropertyName = "width")]
        public Int32 Width { get; set; }


        [JsonProperty(PropertyName = "height")]
        public Int32 Height { get; set; }


        [JsonProperty(PropertyName = "tileWidth")]
        public Int32 TileWidth { get; set; }


        [JsonProperty(PropertyName = "tileHeight")]
        public Int32 TileHeight { get; set; }


        [JsonProperty(PropertyName = "isDefault")]
        public Boolean IsDefault { get; set; }

        [JsonProperty(PropertyName = "size")]
        public Int64 Size { get; set; }
    }

    public class DrawingListResponseModel : DrawingResponseModel
    {
        /// <summary>
        /// These two properties have no JsonProperty attribute, so Newtonsoft.Json matches them by
        /// property name, ignoring case by default.
        /// </summary>
        public string StructureNodeFullName { get; set; }
        public int TicketsCount { get; set; }
    }
}
