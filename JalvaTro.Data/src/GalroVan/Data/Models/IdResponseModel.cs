/*
 * JSON reply carrying one integer "id"; a missing key leaves 0.
 */
using  Newtonsoft.Json;
using System;

namespace GalroVan.Data.Models
{
    public class IdResponseModel
    {
        public IdResponseModel() {
        }

        [JsonProperty(PropertyName = "id")]
        public Int32 Id { get; set; }

    }
}
