/*
 * Declares local storage of diary documents. It stores one document or a list and returns the
 * stored results, reads by id or by diary with an optional type filter, and deletes all of a
 * diary's documents.
 */
using GalroVan.Data.Models;
using JalvaTro.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services
{
    public interface IDiaryDocumentOfflineService
    {
        Task<List<DiaryDocument>> StoreDiaryDocumentsAsync(List<DiaryDocument> diaryDocuments);

        Task<List<DiaryDocument>> GetDiaryDocumentsAsync(Diary diary, DocumentType? type = null);

        Task<DiaryDocument> StoreDiaryDocumentAsync(DiaryDocument diaryDocument);

        Task<DiaryDocument> GetDiaryDocumentAsync(int id);

        Task DeleteDiaryDocumentsAsync(Diary diary);
    }
}
