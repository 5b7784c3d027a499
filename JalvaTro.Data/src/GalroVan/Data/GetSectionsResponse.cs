/*
 * JSON list of sections, with an optional total and three permission flags for the caller.
 */
using System.Collections.Generic;
using JalvaTro.Data.Models.Section;
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class GetSectionsResponse
    {
        [JsonProperty(PropertyName = "items")]
        public IList<SectionResponseModel> Items { get; set; }
        
        [JsonProperty(PropertyName = "totalCount")]
        public int? TotalCount { get; set; }

        /// <summary>
        /// These three flags have no JsonProperty, so they bind by property name, which Json.NET
        /// matches case-insensitively.
        /// </summary>
        public bool CanMakeRegularEntry { get; set; }

        public bool CanMakeOtherEntry { get; set; }

        public bool CanAdministrate { get; set; }
    }
}
