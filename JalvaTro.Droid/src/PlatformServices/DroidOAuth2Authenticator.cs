using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace JalvaTro.Droid.PlatformServices
{
    /// <summary>
    /// OAuth2 authenticator for the implicit "id_token token" flow. DroidAuthenticationService
    /// builds the whole authorize URL itself (response type, client id, scope, redirect URL and
    /// nonce), so the sign-in page opens that URL as it is, without the parameters the base class
    /// would append. The tokens come back in the redirect fragment, which the base reads.
    /// </summary>
    public class DroidOAuth2Authenticator : OAuth2Authenticator
    {
        private readonly Uri _authorizeUrl;

        public DroidOAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
            : base(clientId, scope, authorizeUrl, redirectUrl)
        {
            _authorizeUrl = authorizeUrl;
        }

        /// <summary>
        /// Starts the sign-in (the base runs it) and returns the intent of the sign-in screen.
        /// </summary>
        public Android.Content.Intent GetUI(Android.Content.Context context)
        {
            base.GetUI(context);
            return new Android.Content.Intent();
        }

        public override Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            return Task.FromResult(_authorizeUrl);
        }
    }
}
