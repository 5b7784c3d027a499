/*
 * JSON envelope for a drawing list reply: "items" becomes a list of DrawingListResponseModel and
 * "totalCount" a nullable count. A reply lacking either key leaves that property null.
 */
using  Newtonsoft.Json;
using GalroVan.Data;
using System;
using System.Collections.Generic;

namespace GalroVan.Data.Models
{
    public class GetDrawingsResponseModel
    {
        public GetDrawingsResponseModel() {
        }
        public GetDrawingsResponseModel(IList<DrawingListResponseModel> items = default(IList<DrawingListResponseModel>), Int32? totalCount = default(Int32?))
        {
            Items = items;
            TotalCount = totalCount;
        }

        [JsonProperty(PropertyName = "items")]
        public IList<DrawingListResponseModel> Items { get; set; }


        [JsonProperty(PropertyName = "totalCount")]
        public Int32? TotalCount { get; set; }



    }
}
