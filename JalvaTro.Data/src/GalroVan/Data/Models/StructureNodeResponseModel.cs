/*
 * JSON shape of one structure node in a server reply, with each key mapped to a camelCase name.
 * Most values are nullable, so an absent key stays null. StructureNodeMapper turns it into a
 * StructureNode.
 */
using  Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalroVan.Data.Models
{
    public class StructureNodeResponseModel
    {

        public StructureNodeResponseModel() {

        }
        public StructureNodeResponseModel(
            Int32? projectId = default(Int32?),
            Int32? parentId = default(Int32?),
            Int32? id = default(Int32?),
            String name = default(String),
            Boolean? invalidated = default(Boolean?)
        )
        {
            ProjectId = projectId;
            ParentId = parentId;
            Id = id;
            Name = name;
            Invalidated = invalidated;
        }


        [JsonProperty(PropertyName = "projectId")]
        public Int32? ProjectId { get; set; }


        [JsonProperty(PropertyName = "parentId")]
        public Int32? ParentId { get; set; }


        [JsonProperty(PropertyName = "id")]
        public Int32? Id { get; set; }


        [JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [JsonProperty(PropertyName = "fullName")]
        public String FullName { get; set; }


        [JsonProperty(PropertyName = "invalidated")]
        public Boolean? Invalidated { get; set; }


        [JsonProperty(PropertyName = "drawings")]
        public IList<DrawingResponseModel> Drawings { get; set; }


        /// <summary>
        /// Newtonsoft.Json can still fill this from "drawingsCount", because the explicit
        /// JsonProperty attribute makes a non-public setter usable. Other code cannot set it, and
        /// the constructor leaves it at 0.
        /// </summary>
        [JsonProperty(PropertyName = "drawingsCount")]
        public Int32 DrawingsCount { get; private set; }
    }
}
