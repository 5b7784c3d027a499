/*
 * Wraps a single domain under the JSON key "domain".
 */
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class GetDomainResponse
    {
        [JsonProperty(PropertyName = "domain")]
        public DomainResponseModel Domain { get; set; }
    }
}
