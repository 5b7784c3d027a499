// Stand-in for Xamarin.Auth (not served): the authenticator classes. There is no web view: the sign-in is a plain stand-in
// that requests the authorize URL from the sign-in server stand-in without following redirects, reads the token from the
// fragment (or query) of the Location it is sent to, and raises Completed with an authenticated Account holding
// access_token, id_token, token_type, expires_in (as returned); Error when that fails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) { Message = message; }
        public AuthenticatorErrorEventArgs(Exception exception) : this(exception.Message) { Exception = exception; }
        public string Message { get; }
        public Exception Exception { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public bool ShowErrors { get; set; } = true;
        public bool AllowCancel { get; set; } = true;
        public string Title { get; set; }
        public bool HasCompleted { get; private set; }

        // On a device this returns the platform's sign-in screen (an Android Intent); here it starts the stand-in sign-in
        // and returns this authenticator. A subclass may hide it with the platform-typed form and call this one.
        public virtual object GetUI(object context)
        {
            _ = SignInAsync();
            return this;
        }

        // Runs the whole sign-in; Completed or Error is raised before the task ends.
        public abstract Task SignInAsync();

        public virtual void OnSucceeded(Account account)
        {
            HasCompleted = true;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public virtual void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));

        public virtual void OnError(Exception exception) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(exception));
    }

    public abstract class WebAuthenticator : Authenticator
    {
        public bool ClearCookiesBeforeLogin { get; set; }

        public abstract Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null);
    }

    public class WebRedirectAuthenticator : WebAuthenticator
    {
        readonly Uri initialUrl;

        public WebRedirectAuthenticator(Uri initialUrl, Uri redirectUrl)
        {
            this.initialUrl = initialUrl;
            RedirectUrl = redirectUrl;
        }

        public Uri RedirectUrl { get; }

        public override Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null) => Task.FromResult(initialUrl);

        public static IDictionary<string, string> FormDecode(string encoded) =>
            (encoded ?? "").TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Uri.UnescapeDataString(pair[0].Replace('+', ' ')))
                .ToDictionary(group => group.Key, group => group.Last().Length > 1 ? Uri.UnescapeDataString(group.Last()[1].Replace('+', ' ')) : "");

        // Requests the initial URL as a browser would, without following redirects, and hands the redirect's query and
        // fragment to OnRedirectPageLoaded.
        public override async Task SignInAsync()
        {
            try
            {
                var url = await GetInitialUrlAsync();
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }))
                using (var response = await client.GetAsync(url))
                {
                    var location = response.Headers.Location;
                    if (location == null)
                    {
                        OnError("The sign-in server answered " + (int)response.StatusCode + " without a redirect.");
                        return;
                    }
                    if (!location.IsAbsoluteUri)
                        location = new Uri(url, location);
                    OnRedirectPageLoaded(location, FormDecode(location.Query), FormDecode(location.Fragment));
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        protected virtual void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            var values = fragment.Concat(query.Where(pair => !fragment.ContainsKey(pair.Key))).ToDictionary(pair => pair.Key, pair => pair.Value);
            OnSucceeded(new Account("", values));
        }
    }

    public class OAuth2Authenticator : WebRedirectAuthenticator
    {
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
            : base(authorizeUrl, redirectUrl)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
        }

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }

        // The authorize URL with the implicit-flow parameters it does not carry already added.
        public override Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            var present = FormDecode(AuthorizeUrl.Query);
            var added = new Dictionary<string, string>
            {
                ["client_id"] = ClientId,
                ["redirect_uri"] = RedirectUrl?.OriginalString,
                ["response_type"] = "token",
                ["scope"] = Scope,
            }.Where(pair => !string.IsNullOrEmpty(pair.Value) && !present.ContainsKey(pair.Key))
             .Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value));
            var query = string.Join("&", new[] { AuthorizeUrl.Query.TrimStart('?') }.Concat(added).Where(part => part.Length > 0));
            return Task.FromResult(new UriBuilder(AuthorizeUrl) { Query = query }.Uri);
        }

        protected override void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            var values = fragment.Concat(query.Where(pair => !fragment.ContainsKey(pair.Key))).ToDictionary(pair => pair.Key, pair => pair.Value);
            if (values.TryGetValue("error", out var error))
                OnError("Error authenticating: " + error + (values.TryGetValue("error_description", out var description) ? " " + description : ""));
            else if (values.TryGetValue("access_token", out var token) && !string.IsNullOrEmpty(token))
                OnSucceeded(new Account("", values));
            else
                OnError("The sign-in server sent no access_token.");
        }
    }
}
