/*
 * Holds the partner names for history as plain strings under "items".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class GetPartnerHistoryResponse 
    {
        [JsonProperty(PropertyName = "items")] public IList<string> Items { get; set; }
    }
}
