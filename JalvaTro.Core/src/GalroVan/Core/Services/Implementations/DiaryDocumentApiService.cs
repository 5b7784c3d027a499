/*
 * Wraps the diary document endpoints: listing a diary's documents together with a create
 * permission flag, creating, updating and deleting a document, reading lookups, and uploading,
 * deleting, downloading or previewing attachments. Routes take projectId and diaryId from the
 * Diary and the document and attachment ids from the models, so a document needs its Diary set,
 * and an attachment needs its DiaryDocument and that document's Diary set. A full attachment
 * download first fetches a token from the attachment's token route and passes it as a Token
 * parameter; previews are requested without one. Downloads return the raw response bytes, while
 * the other calls map JSON through DiaryDocumentMapper or return the server-assigned id.
 */
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class DiaryDocumentApiService : BaseApiService, IDiaryDocumentApiService
    {
        public DiaryDocumentApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger)
        : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {
        }

        /// <summary>
        /// Lists the diary's documents, optionally filtered by type, and returns them in a model
        /// together with the server's CanCreate flag.
        /// </summary>
        public async Task<DiaryDocumentsModel> GetDiaryDocumentsAsync(Diary diary, DocumentType? type, CancellationToken cancellationToken)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            // The DocumentType parameter is added only when a type is given; with null, documents
            // of every type are requested.
            if (type != null)
            {
                request.AddParameter("DocumentType", type);
            }

            MyHttpResponse<GetDiaryDocumentsResponse> response = await ExecuteTaskAsync<GetDiaryDocumentsResponse>(request);

            CheckResponseErrors(response);

            var result = new DiaryDocumentsModel
            {
                CanCreate = response.Data.CanCreate,
                Items = new List<DiaryDocument>()
            };

            // Each mapped document gets a back-reference to the diary that was passed in, which
            // the create, update and delete calls later read for their route segments.
            foreach (DiaryDocumentResponseModel diaryDocumentResponse in response.Data.Items)
            {
                DiaryDocument diaryDocument = DiaryDocumentMapper.Map(new DiaryDocument(), diaryDocumentResponse);
                diaryDocument.Diary = diary;
                result.Items.Add(diaryDocument);
            }

            return result;
        }

        /// <summary>
        /// Downloads a full attachment in two steps: first a token for this attachment, then the
        /// file request that carries it.
        /// </summary>
        public async Task<byte[]> DownloadDiaryDocumentAsync(Diary diary, DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken)
        {
            string token = await GetAttachmentTokenAsync(diary.ProjectId, diary.Id, diaryDocumentAttachment.DiaryDocumentId, diaryDocumentAttachment.Id);

            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{documentId}/attachments/{id}");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            request.AddUrlSegment("documentId", diaryDocumentAttachment.DiaryDocumentId);
            request.AddUrlSegment("id", diaryDocumentAttachment.Id);
            request.AddParameter("Token", token);

            // Sent through RestClient directly, so the file body is returned as bytes instead of
            // being deserialized.
            IRestResponse response = await RestClient.ExecuteAsync(request, cancellationToken);

            CheckResponseErrors(response);

            return await Task.FromResult(response.RawBytes);
        }

        /// <summary>
        /// Fetches the preview image of an attachment; unlike the full download, no token is
        /// requested or sent.
        /// </summary>
        public async Task<byte[]> DownloadDiaryDocumentPreviewAsync(Diary diary, DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{documentId}/attachments/{id}/preview");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);
            request.AddUrlSegment("documentId", diaryDocumentAttachment.DiaryDocumentId);
            request.AddUrlSegment("id", diaryDocumentAttachment.Id);

            IRestResponse response = await RestClient.ExecuteAsync(request, cancellationToken);

            CheckResponseErrors(response);

            return await Task.FromResult(response.RawBytes);
        }

        /// <summary>
        /// Requests the token for one attachment, which the download route expects, and returns
        /// only its Token string.
        /// </summary>
        private async Task<string> GetAttachmentTokenAsync(int projectId, int diaryId, int documentId, int attachmentId)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{documentId}/attachments/{id}/token");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", projectId);
            request.AddUrlSegment("diaryId", diaryId);
            request.AddUrlSegment("documentId", documentId);
            request.AddUrlSegment("id", attachmentId);

            var response = await ExecuteTaskAsync<TokenResponse>(request);

            return response.Data.Token;
        }

        /// <summary>
        /// Creates a document under document.Diary and returns the id the server assigned; the
        /// request body is built from the document by DiaryDocumentMapper.
        /// </summary>
        public async Task<int> CreateDiaryDocument(DiaryDocument document)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents", Method.POST);
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", document.Diary.ProjectId);
            request.AddUrlSegment("diaryId", document.Diary.Id);

            var createDocumentModel = DiaryDocumentMapper.Map(new CreateDiaryDocumentRequestModel(), document);
            request.AddJsonBody(createDocumentModel);

            MyHttpResponse<IdResponseModel> response = await ExecuteTaskAsync<IdResponseModel>(request);

            return response.Data.Id;
        }

        /// <summary>
        /// Replaces the server copy of an existing document with a PUT; document.Id must already
        /// hold the server id.
        /// </summary>
        public async Task UpdateDiaryDocument(DiaryDocument document)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{id}", Method.PUT);
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", document.Diary.ProjectId);
            request.AddUrlSegment("diaryId", document.Diary.Id);
            request.AddUrlSegment("id", document.Id);

            var updateDocumentModel = DiaryDocumentMapper.Map(new UpdateDiaryDocumentRequestModel(), document);
            request.AddJsonBody(updateDocumentModel);

            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Deletes the document identified by document.Id inside its diary.
        /// </summary>
        public async Task DeleteDiaryDocument(DiaryDocument document)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{id}", Method.DELETE);
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", document.Diary.ProjectId);
            request.AddUrlSegment("diaryId", document.Diary.Id);
            request.AddUrlSegment("id", document.Id);

            await ExecuteTaskAsync(request);
        }

        /// <summary>
        /// Returns the lookup data for documents as the server sends it, deserialized straight into
        /// DiaryDocumentLookups without any mapping.
        /// </summary>
        public async Task<DiaryDocumentLookups> GetDiaryDocumentLookups(Diary diary)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/lookups");
            request.OnBeforeDeserialization = (rsp) => { rsp.ContentType = "application/json"; };
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);

            MyHttpResponse<DiaryDocumentLookups> response = await ExecuteTaskAsync<DiaryDocumentLookups>(request);

            CheckResponseErrors(response);

            return response.Data;
        }

        /// <summary>
        /// Uploads the attachment's bytes from Data as a multipart part named file, with Name as
        /// the file name, and returns the server-assigned id.
        /// </summary>
        public async Task<int> PostAttachmentAsync(DiaryDocumentAttachment documentAttachment)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{documentId}/attachments", Method.POST);

            request.AddUrlSegment("projectId", documentAttachment.DiaryDocument.Diary.ProjectId);
            request.AddUrlSegment("diaryId", documentAttachment.DiaryDocument.Diary.Id);
            request.AddUrlSegment("documentId", documentAttachment.DiaryDocument.Id);

            request.AddFile("file", documentAttachment.Data, documentAttachment.Name);
            request.AlwaysMultipartFormData = true;

            MyHttpResponse<IdResponseModel> response = await ExecuteTaskAsync<IdResponseModel>(request);

            return response.Data.Id;
        }

        /// <summary>
        /// Deletes one attachment, taking its route ids from the attachment, its document and that
        /// document's diary.
        /// </summary>
        public async Task DeleteAttachmentAsync(DiaryDocumentAttachment documentAttachment)
        {
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/documents/{documentId}/attachments/{id}", Method.DELETE);

            request.AddUrlSegment("projectId", documentAttachment.DiaryDocument.Diary.ProjectId);
            request.AddUrlSegment("diaryId", documentAttachment.DiaryDocument.Diary.Id);
            request.AddUrlSegment("documentId", documentAttachment.DiaryDocument.Id);
            request.AddUrlSegment("id", documentAttachment.Id);

            await ExecuteTaskAsync(request);
        }
    }
}
