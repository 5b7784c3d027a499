/*
 * Keeps diary documents in a local repository and converts between repository records and
 * DiaryDocument objects through DiaryDocumentMapper. Reads fetch one record by id, or load every
 * record and filter in memory by diary and optional type. Writes insert documents one at a time,
 * and deletion removes all of a diary's documents by diary id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Core.DataProvider;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Implementations
{
    public class DiaryDocumentOfflineService : IDiaryDocumentOfflineService
    {
        private IDiaryDocumentRepository repository { get; set; }

        public DiaryDocumentOfflineService(IDiaryDocumentRepository repository)
        {
            this.repository = repository;
        }

        public async Task<DiaryDocument> GetDiaryDocumentAsync(int id)
        {
            var diaryDocument = await repository.GetAsync(id);

            // The record is mapped into a fresh DiaryDocument with no Diary set, unlike the list
            // read below.
            return DiaryDocumentMapper.Map(new DiaryDocument(), diaryDocument);
        }

        public async Task<List<DiaryDocument>> GetDiaryDocumentsAsync(Diary diary, DocumentType? type = null)
        {
            // Loads every record, then keeps those whose DiaryId equals diary.Id and, when type is
            // given, whose Type matches; a null type keeps all types. Sorting by Id gives a stable
            // order, e.g. ids 7, 3, 5 come back as 3, 5, 7.
            var databaseDocuments = (await repository.GetAsync()).Where(p => p.DiaryId == diary.Id && (!type.HasValue || p.Type == type.Value)).OrderBy(o => o.Id).ToList();
            var diaryDocuments = new List<DiaryDocument>();
            foreach (var databaseDocument in databaseDocuments)
            {
                // Each result gets the caller's diary instance before mapping.
                diaryDocuments.Add(DiaryDocumentMapper.Map(new DiaryDocument { Diary = diary }, databaseDocument));
            }
            return diaryDocuments;

        }

        public async Task<DiaryDocument> StoreDiaryDocumentAsync(DiaryDocument diaryDocument)
        {
            var offlineDiaryDocuemnt= DiaryDocumentMapper.Map(new JalvaTro.Data.DiaryDocumentOfflineModel(), diaryDocument);

            await repository.InsertAsync(offlineDiaryDocuemnt);

            // Returns the caller's object, not one rebuilt from the stored record.
            return diaryDocument;
        }

        public async Task<List<DiaryDocument>> StoreDiaryDocumentsAsync(List<DiaryDocument> diaryDocuments)
        {
            // Inserts in list order, awaiting each before the next, and writes results back into
            // the caller's list.
            for (int i = 0; i < diaryDocuments.Count; i++)
            {
                diaryDocuments[i] = await StoreDiaryDocumentAsync(diaryDocuments[i]);
            }
            return diaryDocuments;
        }

        public async Task DeleteDiaryDocumentsAsync(Diary diary)
        {
            await repository.DeleteDiaryDocumentsAsync(diary.Id);
        }
    }
}
