/*
 * Declares a REST client with a base API URL and API calls built either from a URL, HTTP method
 * and token or from a prepared RestRequest, each with an optional data object. It also covers file
 * uploads, and generic overloads return a typed MyHttpResponse<T>.
 */
using GalroVan.Core.Rest.Implementations;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalroVan.Core.Rest.Interfaces
{
    public interface IMyRestClient
    {
        string BaseApiUrl { get; }

        Task<MyHttpResponse> MakeApiCall(string url, HttpMethod method, string token, Object data = null);

        Task<MyHttpResponse> MakeApiCall(RestRequest request, string url, Object data = null);

        Task<MyHttpResponse<T>> MakeApiCall<T>(RestRequest request, string url, Object data = null);

        /// <summary>
        /// The caller supplies the file content by writing it into the Stream handed to writer;
        /// extra form parameters are optional.
        /// </summary>
        Task<MyHttpResponse> PostFile(string url, string fileName, Action<Stream> writer, Dictionary<string, string> parameters = null);

        Task<MyHttpResponse<T>> PostFile<T>(string url, string fileName, Action<Stream> writer, Dictionary<string, string> parameters = null);
    }
}
