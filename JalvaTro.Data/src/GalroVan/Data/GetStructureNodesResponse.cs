/*
 * JSON shape of a paged list of structure nodes: Newtonsoft.Json fills Items from the "items" key
 * and TotalCount from the "totalCount" key. StructureNodeMapper turns each item into a
 * StructureNode.
 */
using GalroVan.Data.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalroVan.Data
{
    public class GetStructureNodesResponse
    {
        public GetStructureNodesResponse() { }
        /// <summary>
        /// Both arguments are optional, so omitting them leaves Items and TotalCount null, the same
        /// as the parameterless constructor.
        /// </summary>
        public GetStructureNodesResponse(
            IList<StructureNodeResponseModel> items = default(IList<StructureNodeResponseModel>),
            Int32? totalCount = default(Int32?)
        )
        {
            Items = items;
            TotalCount = totalCount;
        }

        /// <summary>
        /// Gets Items
        /// </summary>
        [JsonProperty(PropertyName = "items")]
        public IList<StructureNodeResponseModel> Items { get; set; }

        /// <summary>
        /// Gets TotalCount
        /// </summary>

        [JsonProperty(PropertyName = "totalCount")]
        public Int32? TotalCount { get; set; }

    }
}
