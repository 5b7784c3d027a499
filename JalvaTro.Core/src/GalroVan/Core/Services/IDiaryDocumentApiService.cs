/*
 * Declares the server calls for documents that belong to a diary. These list them with an optional
 * DocumentType filter, create, update and delete them, load lookups, download a document or its
 * preview as bytes, and post or delete attachments. Create and attachment-post calls return an
 * int, while listing and downloads accept a CancellationToken.
 */
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Data;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services
{
    public interface IDiaryDocumentApiService
    {
        Task<DiaryDocumentsModel> GetDiaryDocumentsAsync(Diary diary, DocumentType? type, CancellationToken cancellationToken);

        Task<int> CreateDiaryDocument(DiaryDocument document);

        Task UpdateDiaryDocument(DiaryDocument document);

        Task DeleteDiaryDocument(DiaryDocument document);

        Task<DiaryDocumentLookups> GetDiaryDocumentLookups(Diary diary);

        Task<byte[]> DownloadDiaryDocumentPreviewAsync(Diary diary, DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken);

        Task<byte[]> DownloadDiaryDocumentAsync(Diary diary, DiaryDocumentAttachment diaryDocumentAttachment, CancellationToken cancellationToken);

        Task<int> PostAttachmentAsync(DiaryDocumentAttachment documentAttachment);

        Task DeleteAttachmentAsync(DiaryDocumentAttachment documentAttachment);
    }
}
