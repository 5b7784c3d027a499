/*
 * Retrieves project drawings as list items, as single drawings, or as binary images: tiles,
 * previews, mark previews and ticket mark previews. JSON calls go through the generic
 * ExecuteTaskAsync and DrawingMapper. Binary calls use the non-generic ExecuteTaskAsync and read
 * the raw body bytes from response.Response.Content. Mark previews serialize the marks with
 * Json.NET, strip the double quotes with JsonToQuery, and append the text as the marks query
 * value.
 */
using GalroVan.Core.Rest;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class DrawingApiService : BaseApiService, IDrawingApiService
    {
        public DrawingApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, 
                                 IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) 
            : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        public async Task<List<DrawingListViewModel>> GetDrawingsAsync(int projectId, int? structureNodeId = null)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/drawings", Method.GET);
            request.AddUrlSegment("projectId", projectId);

            // When structureNodeId is null, no StructureNodeId parameter is sent and only the
            // projectId segment narrows the request.
            if (structureNodeId.HasValue)
            {
                request.AddParameter("StructureNodeId", structureNodeId);
            }
            var response = await ExecuteTaskAsync<GetDrawingsResponseModel>(request);

            var items = new List<DrawingListViewModel>();
            foreach (var item in response.Data.Items)
                items.Add(DrawingMapper.Map(new DrawingListViewModel(), item));

            return items;
        }

        public async Task<Drawing> GetDrawingAsync(int projectId, int drawingId)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/drawings/{id}", Method.GET);
            // RestSharp consults this hook before deserializing, and forcing the content type
            // makes it use its JSON deserializer whatever header the server sent.
            request.OnBeforeDeserialization = resp =>
            {
                resp.ContentType = "application/json";
            };

            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("id", drawingId);

            var response = await ExecuteTaskAsync<GetDrawingResponseModel>(request);

            return DrawingMapper.Map(new Drawing(), response.Data.Drawing);
        }

        public async Task<byte[]> GetDrawingTileAsync(int projectId, int drawingId, int index)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/drawings/{drawingId}/tiles/{index}", Method.GET);
            request.OnBeforeDeserialization = resp =>
            {
                resp.ContentType = "application/json";
            };

            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("drawingId", drawingId);
            // The index fills {index}, so each tile is a separate request.
            request.AddUrlSegment("index", index);

            var response = await ExecuteTaskAsync(request);
            // Reads the whole body as bytes and waits synchronously on that read with .Result
            // rather than awaiting it.
            return response.Response.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>
        /// This overload takes the route values from drawing.ProjectId and drawing.Id.
        /// </summary>
        public async Task<byte[]> GetDrawingPrewiewAsync(Drawing drawing)
        {
            return await GetDrawingPrewiewAsync(drawing.ProjectId, drawing.Id);
        }
        public async Task<byte[]> GetDrawingPrewiewAsync(int projectId, int drawingId)
        {
            var request = await CreateRestRequest("api/projects/{projectId}/drawings/{drawingId}/preview", Method.GET);
            request.OnBeforeDeserialization = resp =>
            {
                resp.ContentType = "application/json";
            };

            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("drawingId", drawingId);

            var response = await ExecuteTaskAsync(request);
            return response.Response.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>
        /// Removes every double quote and leaves the rest as is; for example, {"a":1} becomes
        /// {a:1}. Prefixing "" does not change the text, and a null argument throws on Replace.
        /// </summary>
        public string JsonToQuery(string jsonQuery)
        {
            string qry = "" + jsonQuery.Replace("\"", "");
            return qry;
        }


        public async Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(Drawing drawing, IDrawingMark[] marks)
        {
            return await GetDrawingmarkspreviewPrewiewAsync(drawing.ProjectId, drawing.Id, marks);
        }

        public async Task<byte[]> GetDrawingmarkspreviewPrewiewAsync(int projectId, int drawingId, IDrawingMark[] marks)
        {
            // When marks is null, this stays empty, and the route still ends with marks= followed
            // by nothing.
            string jsonToPutInQuery = "";
            if (marks != null)
            {
                string marksJson = JsonConvert.SerializeObject(marks);
                jsonToPutInQuery = JsonToQuery(marksJson);
            }
            // The marks text is appended to the resource template as built, and this method does
            // no URL encoding on it.
            var request = await CreateRestRequest("api/projects/{projectId}/drawings/{drawingId}/markspreview?marks=" + jsonToPutInQuery, Method.GET);
            request.OnBeforeDeserialization = resp =>
            {
                resp.ContentType = "application/json";
            };

            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("drawingId", drawingId);

            var response = await ExecuteTaskAsync(request);
            return response.Response.Content.ReadAsByteArrayAsync().Result;
        }

        public async Task<byte[]> GetDrawingWithMarksPrewiewAsync(int projectId, int ticketId)
        {
            // Unlike the other preview routes, this one is keyed by ticket: ticketId fills the
            // {id} placeholder under the project's tickets.
            var request = await CreateRestRequest("api/projects/{projectId}/tickets/{id}/marks/preview", Method.GET);
            request.OnBeforeDeserialization = resp =>
            {
                resp.ContentType = "application/json";
            };

            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("id", ticketId);

            var response = await ExecuteTaskAsync(request);
            return response.Response.Content.ReadAsByteArrayAsync().Result;
        }
    }
}
