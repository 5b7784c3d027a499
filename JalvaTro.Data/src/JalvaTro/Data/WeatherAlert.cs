/*
 * Stores one weather alert, mapping the camel-case keys title, description, severity, issuedAt,
 * expires and uri from JSON onto its properties.
 */
using System;
using Newtonsoft.Json;
using GalroVan.Data;
using SQLite;

namespace JalvaTro.Data
{
    public class WeatherAlert : BaseModel
    {

        /// <summary>
        /// JsonProperty binds this property to the camel-case JSON key whatever serializer naming
        /// settings are in use.
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "severity")]
        public string Severity { get; set; }

        [JsonProperty(PropertyName = "issuedAt")]
        public DateTime IssuedAt { get; set; }

        [JsonProperty(PropertyName = "expires")]
        public DateTime Expires { get; set; }

        [JsonProperty(PropertyName = "uri")]
        public string Uri { get; set; }
    }
}
