/*
 * Serves diary documents from either a remote API service or a local offline store, choosing the
 * source by a RequiredDataSource mode. Every read that hits the server is followed by an offline
 * delete for the diary and a store of the fetched items, so the cache mirrors the latest server
 * answer. Writes, attachment changes and lookups go only to the server and throw
 * NotConnectedException when ConnectivityService reports no connection. Downloads and previews
 * call the API directly, with no connectivity check and no caching.
 */
using GalroVan.Core.Rest;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class DiaryDocumentService : IDiaryDocumentService
    {
        private readonly IDiaryDocumentApiService apiService;
        private readonly IDiaryDocumentOfflineService offlineService;
        /// <summary>
        /// Queried before every server-only call, and its answer alone decides which way the
        /// ServerFirst branch goes.
        /// </summary>
        private ConnectivityService ConnectivityService;

        public DiaryDocumentService(IDiaryDocumentApiService apiService, IDiaryDocumentOfflineService offlineService, ConnectivityService connectivityService)
        {
            this.apiService = apiService;
            this.offlineService = offlineService;
            ConnectivityService = connectivityService;
        }

        /// <summary>
        /// The default mode is ServerFirst. Server reads replace the whole result with the API's
        /// model, while cache reads only fill Items on the initial model.
        /// </summary>
        public async Task<DiaryDocumentsModel> GetDiaryDocumentsAsync(Diary diary, DocumentType? documentType, CancellationToken cancellationToken, 
                                                       RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            // Cache reads never touch CanCreate, so data served from the offline store always
            // reports CanCreate as false.
            DiaryDocumentsModel result = new DiaryDocumentsModel
            {
                CanCreate = false
            };

            // A mode value not listed below matches no case and returns this initial model
            // unchanged.
            switch (requiredServerData)
            {
                // Unlike ServerFirst, this mode fails immediately when offline instead of falling
                // back to the cache.
                case RequiredDataSource.Server:
                    if (!ConnectivityService.IsConnected())
                        throw new NotConnectedException();

                    result = await apiService.GetDiaryDocumentsAsync(diary, documentType, cancellationToken);
                    
                    // cache result in offline database
                    await offlineService.DeleteDiaryDocumentsAsync(diary);
                    // The delete is keyed by diary only, while the stored items come from a query
                    // that also passed documentType.
                    await offlineService.StoreDiaryDocumentsAsync(result.Items);
                    break;
                // This branch reads only from the offline cache and never calls the server.
                case RequiredDataSource.Local:
                    result.Items = await offlineService.GetDiaryDocumentsAsync(diary, documentType);
                    break;
                case RequiredDataSource.LocalFirst:
                    // Only an exception from the offline read triggers the server call; an empty
                    // cache result is returned as is. There is no connectivity check here, so when
                    // offline the API call's own failure propagates to the caller.
                    try
                    {
                        result.Items = await offlineService.GetDiaryDocumentsAsync(diary, documentType);
                    }
                    catch (Exception)
                    {
                        result = await apiService.GetDiaryDocumentsAsync(diary, documentType, cancellationToken);

                        // cache result in offline database
                        await offlineService.DeleteDiaryDocumentsAsync(diary);
                        await offlineService.StoreDiaryDocumentsAsync(result.Items);
                    }
                    break;
                // This branch prefers the server when connected, refreshes the cache, and falls
                // back to the cache only when offline.
                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected())
                    {
                        result = await apiService.GetDiaryDocumentsAsync(diary, documentType, cancellationToken);

                        // cache result in offline database
                        await offlineService.DeleteDiaryDocumentsAsync(diary);
                        await offlineService.StoreDiaryDocumentsAsync(result.Items);
                    }
                    else
                        result.Items = await offlineService.GetDiaryDocumentsAsync(diary, documentType);
                    break;
            }

            return result;
        }

        /// <summary>
        /// The diary is reached through the attachment's DiaryDocument, so that reference must be
        /// set. The bytes come straight from the API and are not cached.
        /// </summary>
        public async Task<byte[]> DownloadDiaryDocumentAsync (DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken)
        {
            return await apiService.DownloadDiaryDocumentAsync(diaryDocumentAttachment.DiaryDocument.Diary, diaryDocumentAttachment, cancellationToken);
        }

        public async Task<byte[]> GetDiaryDocumentPreviewAsync(DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken)
        {
            return await apiService.DownloadDiaryDocumentPreviewAsync(diaryDocumentAttachment.DiaryDocument.Diary, diaryDocumentAttachment, cancellationToken);
        }

        /// <summary>
        /// The offline cache is not updated here, so a Local read will not show the new document
        /// until a later server read refreshes the diary.
        /// </summary>
        public async Task<int> CreateDiaryDocumentAsync(DiaryDocument document)
        {
            if (!ConnectivityService.IsConnected())
                throw new NotConnectedException();

            return await apiService.CreateDiaryDocument(document);
        }

        /// <summary>
        /// Like create, this changes only the server copy; cached rows stay stale until the next
        /// server read.
        /// </summary>
        public async Task UpdateDiaryDocument(DiaryDocument document)
        {
            if (!ConnectivityService.IsConnected())
                throw new NotConnectedException();

            await apiService.UpdateDiaryDocument(document);
        }

        public async Task DeleteDiaryDocumentAsync(DiaryDocument document)
        {
            if (!ConnectivityService.IsConnected())
                throw new NotConnectedException();

            await apiService.DeleteDiaryDocument(document);
        }

        /// <summary>
        /// Returns whatever integer the API returns, unchanged; the cache is not touched.
        /// </summary>
        public async Task<int> CreateAttachmentAsync(DiaryDocumentAttachment documentAttachment)
        {
            if (!ConnectivityService.IsConnected())
                throw new NotConnectedException();

            return await apiService.PostAttachmentAsync(documentAttachment);
        }

        public async Task DeleteAttachmentAsync(DiaryDocumentAttachment documentAttachment)
        {
            if (!ConnectivityService.IsConnected())
                throw new NotConnectedException();

            await apiService.DeleteAttachmentAsync(documentAttachment);
        }

        /// <summary>
        /// Lookups have no offline copy, so they are available only while connected.
        /// </summary>
        public async Task<DiaryDocumentLookups> GetDiaryDocumentLookups(Diary diary)
        {
            if (!ConnectivityService.IsConnected())
                throw new NotConnectedException();

            return await apiService.GetDiaryDocumentLookups(diary);
        }
    }
}
