using Newtonsoft.Json;

namespace JalvaTro.Core.ApiService.Auth
{

    /// <summary>
    /// Maps the "userinfo_endpoint" field of an authorization metadata response.
    /// </summary>
    public class AuthorizationEndPoints
    {
        [JsonProperty(PropertyName = "userinfo_endpoint")]
        public string UserInfoEndPoint { get; set; }

    }
}
