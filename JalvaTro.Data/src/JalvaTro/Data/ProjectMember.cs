/*
 * Member of a project, mapping camel-case JSON keys to its project and user ids and picture, plus
 * raw picture bytes.
 */
using GalroVan.Data;
using Newtonsoft.Json;
using SQLite;

namespace JalvaTro.Data
{
    public class ProjectMember : BaseModel
    {
        [JsonProperty(PropertyName = "projectId")]
        public int ProjectId { get; set; }

        [JsonProperty(PropertyName = "userId")]
        public int UserId { get; set; }
        [JsonProperty(PropertyName = "picture")]
        public string Picture { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET uses the property name itself as the key.
        /// </summary>
        public byte[] PictureData { get; set; }

    }
}
