/*
 * Holds the user info JSON that CoreAuthenticationService fetches, mapped with Newtonsoft.Json.
 * Each property binds one OpenID Connect claim such as sub, name, given_name, locale or picture,
 * plus administrator_role.
 */
using Newtonsoft.Json;

namespace JalvaTro.Core.ApiService.Auth
{
    public class DeltaUserInfo
    {
        [JsonProperty(PropertyName = "sub")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "given_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "family_name")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "phone_number")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "locale")]
        public string Language { get; set; }

        /// <summary>
        /// A URL, not image data; CoreAuthenticationService downloads it separately.
        /// </summary>
        [JsonProperty(PropertyName = "picture")]
        public string Picture { get; set; }

        /// <summary>
        /// Kept as the raw string; no boolean conversion is applied.
        /// </summary>
        [JsonProperty(PropertyName = "administrator_role")]
        public string Admin { get; set; }
    }
}
