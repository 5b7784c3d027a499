/*
 * Paged JSON list of projects, with an optional total count and whether the caller may create
 * projects.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class GetProjectsResponse
    {
        [JsonProperty(PropertyName = "items")]
        public IList<ProjectResponseModel> Items { get; set; }

        /// <summary>
        /// Null when the JSON omits the count.
        /// </summary>
        [JsonProperty(PropertyName = "totalCount")]
        public int? TotalCount { get; set; }

        [JsonProperty(PropertyName = "canCreate")]
        public bool CanCreate { get; set; }
    }
}
