/*
 * Base class for OpenID Connect sign-in; subclasses implement LoginAsync. This class reads the
 * token and account from IAuthCredential, fetches endpoint discovery JSON and user info over HTTP,
 * and chooses the configuration URL. GetUserInfo sends the account's access_token as a Bearer
 * header, keeps the result in UserInfo, writes the user name, picture URL and Base64 picture into
 * the account properties, and saves it. GetUserInfo(Account) needs OicdEndPoints set beforehand,
 * because GetAuthorizationEndPoints returns endpoints but does not assign them.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GalroVan.Core.Classes;
using Plugin.Settings.Abstractions;
using Xamarin.Auth;

using Newtonsoft.Json;

namespace JalvaTro.Core.ApiService.Auth
{
    public abstract class CoreAuthenticationService : IAuthenticationService
    {

        /// <summary>
        /// Read by OpenidConfigurationURL for the review flag and the configuration URL preference.
        /// </summary>
        protected ISettings AppSettings;
        protected IAuthCredential AuthCredential { get; set; }
        protected OicdEndPoints OicdEndPoints { get; set; }
        public DeltaUserInfo UserInfo { get; set; }

        public abstract Task<AuthenticatorCompletedEventArgs> LoginAsync();

        protected CoreAuthenticationService(ISettings appSettings, IAuthCredential authCreditial)
        {
            AppSettings = appSettings;
            AuthCredential = authCreditial;
        }

        public async Task<string> GetToken()
        {
            return await AuthCredential.GetToken();
        }

        /// <summary>
        /// Downloads the JSON at url and deserializes it into OicdEndPoints. string.Format with
        /// string.Empty only blanks a {0} placeholder, so a url with other braces would throw
        /// FormatException.
        /// </summary>
        protected async Task<OicdEndPoints> GetAuthorizationEndPoints(string url)
        {
            var client = new HttpClient();

            var uri = new Uri(string.Format(url, string.Empty));
            var response = await client.GetAsync(uri);

            var apiResult = await response.Content.ReadAsStringAsync();

            var endPoints = JsonConvert.DeserializeObject<OicdEndPoints>(apiResult);
            client.Dispose();
            return endPoints;
        }

        /// <summary>
        /// Reads UserInfoEndPoint from OicdEndPoints, so a NullReferenceException follows if that
        /// property is still null.
        /// </summary>
        public virtual async Task<DeltaUserInfo> GetUserInfo(Account account)
        {
            return await GetUserInfo(account, OicdEndPoints.UserInfoEndPoint);
        }

        protected virtual async Task<DeltaUserInfo> GetUserInfo(Account account, string userInfoEndPoint)
        {
            var client = new HttpClient();

            var uri = new Uri(string.Format(userInfoEndPoint, string.Empty));
            // The dictionary indexer throws KeyNotFoundException when the account has no
            // access_token property.
            var accessToken = account.Properties["access_token"];

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await client.GetAsync(uri);

            // On a non-success status the client is disposed first, then EnsureSuccessStatusCode
            // throws HttpRequestException, so nothing below runs.
            if (!response.IsSuccessStatusCode)
            {
                client.Dispose();
                response.EnsureSuccessStatusCode();
            }

            var apiResult = await response.Content.ReadAsStringAsync();

            // UserInfo must be set before StoreAccountUserInfo, because GetUserPicture checks
            // UserInfo.Picture rather than only its parameter.
            UserInfo = JsonConvert.DeserializeObject<DeltaUserInfo>(apiResult);

            await StoreAccountUserInfo(account, UserInfo);

            client.Dispose();

            return UserInfo;
        }

        /// <summary>
        /// Updates the account in place and saves it through AuthCredential. The user name and
        /// picture_url come from userInfo, and picture holds Base64 image bytes or an empty string
        /// when no image was fetched.
        /// </summary>
        private async Task StoreAccountUserInfo(Account account, DeltaUserInfo userInfo)
        {
            account.Username = userInfo.UserName;

            if (account.Properties.ContainsKey("picture_url"))
            {
                account.Properties["picture_url"] = userInfo.Picture;
            }
            else
            {
                account.Properties.Add("picture_url", userInfo.Picture);
            }


            // Downloads from UserInfo.Picture; a null result leads to an empty picture value
            // below.
            byte[] userImage = await GetUserPicture(UserInfo.Picture);

            if (account.Properties.ContainsKey("picture_url"))
            {
                if (userImage != null)
                    account.Properties["picture"] = Convert.ToBase64String(userImage);
                else
                    account.Properties["picture"] = "";
            }
            else
            {
                if (userImage != null)
                    account.Properties.Add("picture", Convert.ToBase64String(userImage));
                else
                    account.Properties.Add("picture", "");
            }

            await AuthCredential.Save(account);
        }

        /// <summary>
        /// Returns bytes only when UserInfo.Picture is non-empty and the GET answers 200 OK. Any
        /// other status, including other 2xx codes, gives null, while a failed request still throws
        /// from GetAsync.
        /// </summary>
        private async Task<byte[]> GetUserPicture(string pictureUrl)
        {
            if (!string.IsNullOrEmpty(UserInfo.Picture))
            {
                var client = new HttpClient();

                var uri = new Uri(string.Format(pictureUrl, string.Empty));

                var response = await client.GetAsync(uri);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return await response.Content.ReadAsByteArrayAsync();
                }

            }

            return null;
        }

        /// <summary>
        /// Loads the stored account from AuthCredential and hands it to GetUserInfo(Account).
        /// </summary>
        public virtual async Task<DeltaUserInfo> GetUserInfo()
        {
            var account = await AuthCredential.GetAccount();
            return await GetUserInfo(account);
        }

        /// <summary>
        /// The client id and redirect URLs come from JalvaTroCompanySettings, while the scope is a
        /// fixed string.
        /// </summary>
        public string AuthServerClientId => JalvaTroCompanySettings.ClientId;

        public string AuthServerScope => "openid profile elterel_buildary_api";

        public string AuthServerRedirectURL => JalvaTroCompanySettings.AuthServerRedirectURL;

        public string AuthServerLogoutRedirectURL => JalvaTroCompanySettings.AuthServerLogoutRedirectURL;

        /// <summary>
        /// For either DRALETO company the URL always comes from JalvaTroCompanySettings. When
        /// ForReviewPreference is true, reading this property first switches the static Companny to
        /// AppCompanies.Devel. Other companies use the pref_openid_configuration_url setting and
        /// fall back to the company's endpoint URL.
        /// </summary>
        public string OpenidConfigurationURL
        {
            get
            {
                if (JalvaTroCompanySettings.IsDRALETOCompany || JalvaTroCompanySettings.IsDRALETOTestCompany)
                {
                    if (AppSettings.GetValueOrDefault(GlobalSettings.ForReviewPreference, false))
                        JalvaTroCompanySettings.Companny = AppCompanies.Devel;

                    return JalvaTroCompanySettings.AuthServerEndPointURL;
                }

                var test = AppSettings.GetValueOrDefault("pref_openid_configuration_url", JalvaTroCompanySettings.AuthServerEndPointURL);

                return test;
            }
        }
    }
}
