/*
 * Repository for diary document records, built on the shared RepositoryAsync base; it adds a read
 * and a bulk delete, both filtered by the owning diary id.
 */
namespace JalvaTro.Core.DataProvider
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using JalvaTro.Data;

    public class DiaryDocumentRepository : RepositoryAsync<DiaryDocumentOfflineModel>, IDiaryDocumentRepository
    {
        public DiaryDocumentRepository(ISQLiteDBConnection database)
            : base(database)
        {
        }

        public async Task DeleteDiaryDocumentsAsync(int diaryId)
        {
            // Removes all documents for the diary in one DELETE statement; if none match, nothing
            // is deleted.
            await Database.Table<DiaryDocumentOfflineModel>().DeleteAsync(p => p.DiaryId == diaryId);
        }

        public async Task<List<DiaryDocumentOfflineModel>> GetDiaryDocumentsAsync(int diaryId)
        {
            return await GetListAsync(p => p.DiaryId == diaryId);
        }
    }
}
