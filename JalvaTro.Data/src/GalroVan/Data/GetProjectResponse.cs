/*
 * JSON envelope whose "project" property holds one project.
 */
using GalroVan.Data.Models;
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class GetProjectResponse
    {
        [JsonProperty(PropertyName = "project")]
        public ProjectResponseModel Project { get; set; }
    }
}
