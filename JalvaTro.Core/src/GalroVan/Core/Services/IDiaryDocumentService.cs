/*
 * Declares the diary document operations for callers, in parallel with IDiaryDocumentApiService.
 * Listing lets the caller choose a RequiredDataSource, and the preview and download methods take
 * only the attachment, with no Diary argument.
 */
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Data;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services
{
    public interface IDiaryDocumentService
    {
        /// <summary>
        /// Defaults read ServerFirst with no type filter and no cancellation.
        /// </summary>
        Task<DiaryDocumentsModel> GetDiaryDocumentsAsync(Diary diary, DocumentType? documentType = null, CancellationToken cancellationToken = default, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<DiaryDocumentLookups> GetDiaryDocumentLookups(Diary diary);

        Task<int> CreateDiaryDocumentAsync(DiaryDocument document);

        Task UpdateDiaryDocument(DiaryDocument document);

        Task DeleteDiaryDocumentAsync(DiaryDocument document);

        /// <summary>
        /// Cancellation is optional here, unlike the API service where a token is required.
        /// </summary>
        Task<byte[]> GetDiaryDocumentPreviewAsync(DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken = default);

        Task<byte[]> DownloadDiaryDocumentAsync(DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken = default);

        Task<int> CreateAttachmentAsync(DiaryDocumentAttachment documentAttachment);

        Task DeleteAttachmentAsync(DiaryDocumentAttachment documentAttachment);
    }
}
