using Newtonsoft.Json;

namespace JalvaTro.Core.ApiService.Auth
{

    /// <summary>
    /// Maps the "authorization_endpoint" and "userinfo_endpoint" fields of the OpenID discovery
    /// document.
    /// </summary>
    public class OicdEndPoints
    {
        public string authorization_endpoint { get; set; }

        [JsonProperty(PropertyName = "userinfo_endpoint")]
        public string UserInfoEndPoint { get; set; }

    }
}
