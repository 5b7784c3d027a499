using GalroVan.Core.Rest.Interfaces;
using JalvaTro.Core;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using MimeMapping;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace GalroVan.Core.Rest.Implementations
{
    /// <summary>
    /// Sends the requests the API services build with RestSharp through HttpClient. Every HTTP
    /// status comes back as a response; only a failed transport throws. A 200 body is deserialized
    /// into Data and a 400 body into Error.
    /// </summary>
    public class MyRestClient : IMyRestClient
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly ISettings settings;
        private readonly IAuthenticationService authenticationService;

        public MyRestClient(ISettings settings, IAuthenticationService authenticationService)
        {
            this.settings = settings;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// The server the user set in the data sync settings, else the company's server.
        /// </summary>
        public string BaseApiUrl
        {
            get { return settings.GetValueOrDefault("pref_api_server_url", JalvaTroCompanySettings.APIServerURL); }
        }

        public async Task<MyHttpResponse> MakeApiCall(string url, HttpMethod method, string token, object data = null)
        {
            var message = new HttpRequestMessage(method, url);
            message.Headers.TryAddWithoutValidation("authorization", $"Bearer {token}");
            if (data != null)
            {
                message.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            }
            return await SendAsync(new MyHttpResponse(), message);
        }

        /// <summary>
        /// data is not sent: the request carries its JSON body itself, and the callers that pass
        /// data pass a cancellation token.
        /// </summary>
        public async Task<MyHttpResponse> MakeApiCall(RestRequest request, string url, object data = null)
        {
            return await SendAsync(new MyHttpResponse(), CreateMessage(request, url));
        }

        public async Task<MyHttpResponse<T>> MakeApiCall<T>(RestRequest request, string url, object data = null)
        {
            return await SendAsync<T>(CreateMessage(request, url));
        }

        public async Task<MyHttpResponse> PostFile(string url, string fileName, Action<Stream> writer, Dictionary<string, string> parameters = null)
        {
            return await SendAsync(new MyHttpResponse(), await CreateFileMessage(url, fileName, writer, parameters));
        }

        public async Task<MyHttpResponse<T>> PostFile<T>(string url, string fileName, Action<Stream> writer, Dictionary<string, string> parameters = null)
        {
            return await SendAsync<T>(await CreateFileMessage(url, fileName, writer, parameters));
        }

        /// <summary>
        /// The request's method and header parameters, and its body parameter as JSON; the url
        /// already holds the path segments and the query.
        /// </summary>
        private HttpRequestMessage CreateMessage(RestRequest request, string url)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.Method.ToString()), url);
            foreach (var parameter in request.Parameters.Where(p => p.Type == ParameterType.HttpHeader))
            {
                message.Headers.TryAddWithoutValidation(parameter.Name, parameter.Value?.ToString());
            }
            var body = request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody);
            if (body != null)
            {
                // The body may still be the object AddJsonBody was given, or already its JSON.
                var json = body.Value as string ?? JsonConvert.SerializeObject(body.Value);
                message.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return message;
        }

        /// <summary>
        /// A multipart POST of the file the writer fills, plus the parameters as form fields. The
        /// caller passes no authorization, so the current token is added here.
        /// </summary>
        private async Task<HttpRequestMessage> CreateFileMessage(string url, string fileName, Action<Stream> writer, Dictionary<string, string> parameters)
        {
            var stream = new MemoryStream();
            writer(stream);
            stream.Position = 0;

            var file = new StreamContent(stream);
            file.Headers.ContentType = new MediaTypeHeaderValue(MimeUtility.GetMimeMapping(fileName));
            var content = new MultipartFormDataContent();
            content.Add(file, "file", fileName);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    content.Add(new StringContent(parameter.Value), parameter.Key);
                }
            }

            var message = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            message.Headers.TryAddWithoutValidation("authorization", $"Bearer {await authenticationService.GetToken()}");
            return message;
        }

        /// <summary>
        /// No connection or no answer in time leaves Response null, which the callers report as
        /// no response.
        /// </summary>
        private async Task<MyHttpResponse> SendAsync(MyHttpResponse result, HttpRequestMessage message)
        {
            try
            {
                using (message)
                {
                    result.Response = await httpClient.SendAsync(message);
                }
            }
            catch (HttpRequestException)
            {
                return result;
            }
            catch (TaskCanceledException)
            {
                return result;
            }
            if (result.Response.StatusCode == HttpStatusCode.BadRequest)
            {
                result.Error = Deserialize<BadRequestErrorMessageModel>(await result.Response.Content.ReadAsStringAsync());
            }
            return result;
        }

        private async Task<MyHttpResponse<T>> SendAsync<T>(HttpRequestMessage message)
        {
            var result = new MyHttpResponse<T>();
            await SendAsync(result, message);
            if (result.Response?.StatusCode == HttpStatusCode.OK)
            {
                result.Data = Deserialize<T>(await result.Response.Content.ReadAsStringAsync());
            }
            return result;
        }

        /// <summary>
        /// A body that is not JSON of the type gives the default value.
        /// </summary>
        private static T Deserialize<T>(string content)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }
}
