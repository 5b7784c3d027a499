/*
 * Extends the generic async repository for offline diary documents, adding reading and deleting of
 * every document that belongs to one diary id.
 */
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    public interface IDiaryDocumentRepository : IRepositoryAsync<DiaryDocumentOfflineModel>
    {
        Task<List<DiaryDocumentOfflineModel>> GetDiaryDocumentsAsync(int diaryId);
        Task DeleteDiaryDocumentsAsync(int diaryId);
    }
}
