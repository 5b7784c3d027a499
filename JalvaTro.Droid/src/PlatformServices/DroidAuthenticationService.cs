/*
 * Runs the OpenID Connect implicit sign-in on Android through a Xamarin.Auth web UI and turns its
 * events into one awaited result. LoginAsync reads the provider's endpoints, builds the authorize
 * URL with a fresh nonce and starts the authenticator's activity from the current top activity. It
 * then waits on a TaskCompletionSource that the Completed and Error handlers fill. A successful
 * result loads user info through the base class before it is returned.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidAuthenticationService : CoreAuthenticationService, IAuthenticationService
    {
        public DroidAuthenticationService(ISettings appSettings, IAuthCredential authCreditional) :
            base(appSettings, authCreditional)
        {
        }

        /// <summary>
        /// 16 random bytes become 32 lowercase hex characters: BitConverter gives "0A-1B-...", then
        /// the dashes are removed and the case is lowered.
        /// </summary>
        private static string CreateNonce()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public override async Task<Xamarin.Auth.AuthenticatorCompletedEventArgs> LoginAsync()
        {
            try
            {
                OicdEndPoints = await GetAuthorizationEndPoints(OpenidConfigurationURL);

                // Scope, response type and nonce travel in this URL, which is why the
                // authenticator below gets an empty scope; response_type is escaped to
                // id_token%20token.
                Uri loginUri = new Uri(
                    OicdEndPoints.authorization_endpoint +
                    "?response_type=" + Uri.EscapeDataString("id_token token") +
                    "&client_id=" + AuthServerClientId +
                    "&scope=" + Uri.EscapeDataString(AuthServerScope) +
                    "&redirect_uri=" + Uri.EscapeDataString(AuthServerRedirectURL) +
                    "&nonce=" + CreateNonce());

                var FAuthenticator = new DroidOAuth2Authenticator(
                       clientId: AuthServerClientId,
                        scope: "",
                        authorizeUrl: loginUri,
                        redirectUrl: new Uri(AuthServerRedirectURL))
                {
                    ShowErrors = false,
                    AllowCancel = true
                };

                // Cookies are kept only when a user is already authenticated, so an existing web
                // session can be reused only in that case.
                FAuthenticator.ClearCookiesBeforeLogin = !await AuthCredential.IsAuthenticated();

                var tcs1 = new TaskCompletionSource<Xamarin.Auth.AuthenticatorCompletedEventArgs>();

                // Both branches complete the task with the event args unchanged; TrySetResult
                // ignores later calls, so whichever of Completed or Error fires first decides the
                // result.
                void OnCompleted(object o, Xamarin.Auth.AuthenticatorCompletedEventArgs e)
                {
                    try
                    {
                        if (e.IsAuthenticated)
                        {
                            tcs1.TrySetResult(e);
                        }
                        else
                        {
                            tcs1.TrySetResult(e);
                        }
                    }
                    catch (Exception ex)
                    {
                        tcs1.TrySetResult(new Xamarin.Auth.AuthenticatorCompletedEventArgs(null));
                    }
                }

                void OnError(object o, Xamarin.Auth.AuthenticatorErrorEventArgs e)
                {
                    // An error becomes a completed result with no account, which reports as not
                    // authenticated, and is also tracked in App Center Crashes.
                    tcs1.TrySetResult(new Xamarin.Auth.AuthenticatorCompletedEventArgs(null));
                    Crashes.TrackError(new UnauthorizedException(e.Message));
                }

                try
                {
                    FAuthenticator.Completed += OnCompleted;
                    FAuthenticator.Error += OnError;

                    Activity mContext = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

                    Intent authenticationIntent = FAuthenticator.GetUI(mContext);
                    mContext.StartActivity(authenticationIntent);

                    var result = await tcs1.Task;

                    if (result.IsAuthenticated)
                    {
                        Log.Info("LoginAsync", "Login sucesfull");
                        await GetUserInfo(result.Account);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    Log.Info("LoginAsync", "Login unsucesfull");
                    throw ex;
                }
                finally
                {
                    // Handlers are removed on every exit so the authenticator stops calling into
                    // this finished login.
                    FAuthenticator.Completed -= OnCompleted;
                    FAuthenticator.Error -= OnError;
                }

            }
            catch (AuthorizationLoggedUserChangeException exa)
            {
                // A logged-in user change passes through as itself; any other failure, including
                // those rethrown by the inner block, is tracked and then replaced by
                // UnauthorizedException.
                Crashes.TrackError(exa);              
                throw exa;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);               
                throw new UnauthorizedException();
            }
        }
    }
}
