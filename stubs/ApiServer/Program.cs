// Stand-in for the app's REST backend and its sign-in server (not to be had): the host, the bearer check and the
// plain OpenID Connect stand-in (discovery, implicit-flow authorize, userinfo). Start: dotnet run -- --port N.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>Starts the server on 127.0.0.1; tests call StartAsync(0) in-process and use BaseAddress.</summary>
    public sealed class ApiServerHost : IAsyncDisposable
    {
        readonly WebApplication app;

        public string BaseAddress { get; }
        public Store Store { get; }

        ApiServerHost(WebApplication app, Store store, string baseAddress)
        {
            this.app = app;
            Store = store;
            BaseAddress = baseAddress;
        }

        public static async Task<ApiServerHost> StartAsync(int port = 0, string seedPath = null, string urls = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(urls ?? $"http://127.0.0.1:{port}");
            var store = Store.Load(seedPath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var app = builder.Build();
            Map(app, store);
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new ApiServerHost(app, store, address.TrimEnd('/') + "/");
        }

        public static ApiServerHost Start(int port = 0, string seedPath = null) => StartAsync(port, seedPath).GetAwaiter().GetResult();

        public async Task StopAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public void Stop() => StopAsync().GetAwaiter().GetResult();

        public ValueTask DisposeAsync() => new(StopAsync());

        public static async Task Main(string[] args)
        {
            int port = 5080;
            string urls = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--urls") urls = args[i + 1];
            }
            var host = await StartAsync(port, null, urls);
            Console.WriteLine($"ApiServer stand-in listening on {host.BaseAddress} (Ctrl+C stops it)");
            await host.app.WaitForShutdownAsync();
            await host.app.DisposeAsync();
        }

        public static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        static readonly System.Text.RegularExpressions.Regex DirectDownload = new("/(attachments/\\d+|daily-report|other-entry-report)$");

        public static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}/";

        public static SeedUser User(HttpContext c) => (SeedUser)c.Items["user"];

        static SeedUser Bearer(HttpContext c, Store s)
        {
            var header = c.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            return s.IssuedTokens.TryGetValue(header.Substring(7).Trim(), out var id) ? s.User(id) : null;
        }

        static void Map(WebApplication app, Store s)
        {
            // Every /api call needs a valid bearer token; the direct downloads may carry a download token instead.
            app.Use(async (c, next) =>
            {
                if (c.Request.Path.StartsWithSegments("/api"))
                {
                    SeedUser user;
                    lock (s.Sync)
                    {
                        user = Bearer(c, s);
                        if (user == null && HttpMethods.IsGet(c.Request.Method) && DirectDownload.IsMatch(c.Request.Path.Value)
                            && s.DownloadTokens.TryGetValue(c.Request.Query["Token"].ToString(), out var t)) user = s.User(t.UserId);
                    }
                    if (user == null) { c.Response.StatusCode = 401; return; }
                    c.Items["user"] = user;
                }
                await next();
            });

            // The discovery document lists no jwks_uri and offers only "none" for signing, unlike
            // a provider that follows OpenID Connect Discovery, where jwks_uri is required and
            // RS256 must be among the signing algorithms.
            app.MapGet("/.well-known/openid-configuration", (HttpRequest r) => Json.Ok(new JObject
            {
                ["issuer"] = Base(r).TrimEnd('/'),
                ["authorization_endpoint"] = Base(r) + "connect/authorize",
                ["userinfo_endpoint"] = Base(r) + "connect/userinfo",
                ["response_types_supported"] = new JArray("id_token token", "token"),
                ["scopes_supported"] = new JArray("openid", "profile", "elterel_buildary_api"),
                ["subject_types_supported"] = new JArray("public"),
                ["id_token_signing_alg_values_supported"] = new JArray("none"),
            }));

            // Implicit flow: redirects at once for the user named by login_hint (name, e-mail or sub), else the first seed user.
            app.MapGet("/connect/authorize", (HttpRequest r) =>
            {
                var redirect = r.Query["redirect_uri"].ToString();
                if (!Uri.TryCreate(redirect, UriKind.Absolute, out _)) return Json.Bad("invalid_request", "redirect_uri is missing or not absolute.");
                var hint = r.Query["login_hint"].ToString();
                SeedUser user;
                lock (s.Sync) user = s.Users.FirstOrDefault(u => hint != "" && (u.Name == hint || u.Email == hint || u.Sub == hint)) ?? s.Users.First();
                // The fragment always carries both tokens, whatever response_type asks for, and
                // client_id and redirect_uri are not checked against any registration. A standard
                // OpenID Connect provider returns only the tokens named by response_type and
                // accepts only a redirect_uri registered for the client.
                var fragment = $"access_token={Uri.EscapeDataString(user.Token)}&id_token={IdToken(r, user, r.Query["nonce"])}"
                    + $"&token_type=Bearer&expires_in=3600&scope={Uri.EscapeDataString(r.Query["scope"].ToString())}&state={Uri.EscapeDataString(r.Query["state"].ToString())}";
                return Results.Redirect(redirect + "#" + fragment);
            });

            app.MapGet("/connect/userinfo", (HttpContext c) =>
            {
                SeedUser u;
                lock (s.Sync) u = Bearer(c, s);
                if (u == null) return Json.Unauthorized();
                return Json.Ok(new JObject
                {
                    ["sub"] = u.Sub, ["name"] = u.Name, ["given_name"] = u.GivenName, ["family_name"] = u.FamilyName,
                    ["email"] = u.Email, ["locale"] = u.Locale, ["picture"] = Base(c.Request) + "pictures/users/" + u.Id, ["administrator_role"] = "false",
                });
            });

            app.MapGet("/pictures/{kind}/{id:int}", (string kind, int id) => Results.File(Png, "image/png"));

            Api.Map(app, s);
            Sections.Map(app, s);
            Files.Map(app, s);
        }

        /// <summary>An unsigned JWT (alg none) with the user's claims; the app only passes it on.</summary>
        static string IdToken(HttpRequest r, SeedUser u, string nonce)
        {
            static string B64(JObject o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(o.ToString(Newtonsoft.Json.Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return B64(new JObject { ["alg"] = "none", ["typ"] = "JWT" }) + "." + B64(new JObject
            {
                ["iss"] = Base(r).TrimEnd('/'), ["sub"] = u.Sub, ["name"] = u.Name, ["email"] = u.Email, ["nonce"] = nonce,
                ["aud"] = r.Query["client_id"].ToString(), ["iat"] = now, ["exp"] = now + 3600,
            }) + ".";
        }
    }
}
