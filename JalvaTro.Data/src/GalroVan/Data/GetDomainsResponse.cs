/*
 * Holds a list of domains under "items" and an optional total count under "totalCount".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalroVan.Data
{
    public class GetDomainsResponse
    {
        [JsonProperty(PropertyName = "items")]
        public IList<DomainResponseModel> Items { get; set; }

        [JsonProperty(PropertyName = "totalCount")]
        public int? TotalCount { get; set; }
    }
}
