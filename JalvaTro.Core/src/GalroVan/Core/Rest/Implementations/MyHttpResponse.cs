/*
 * Pairs an HTTP response with a parsed error model; the generic form adds typed Data.
 */
using JalvaTro.Core.ApiService;
using System.Net.Http;

namespace GalroVan.Core.Rest.Implementations
{
    public class MyHttpResponse
    {
        public HttpResponseMessage Response;

        public BadRequestErrorMessageModel Error;
    }

    public class MyHttpResponse<T> : MyHttpResponse
    {
        public T Data;
    }
}
