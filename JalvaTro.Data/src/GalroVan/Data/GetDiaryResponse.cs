/*
 * Wraps a single diary under the JSON key "diary".
 */
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class GetDiaryResponse
    {
        [JsonProperty(PropertyName = "diary")]
        public DiaryResponseModel Diary { get; set; }
    }
}
