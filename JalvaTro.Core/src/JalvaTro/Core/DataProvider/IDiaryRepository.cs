/*
 * Extends the generic async repository for offline diaries with further queries: a project's
 * diaries, day records for a single date or a date range, a list of recent diaries, authorized
 * people, and partner history. Days, authorized people and partner history use their own offline
 * model types, so this repository handles several models besides DiaryOfflineModel.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;
using JalvaTro.Data.DbModels;

namespace JalvaTro.Core.DataProvider
{
    public interface IDiaryRepository : IRepositoryAsync<DiaryOfflineModel>
    {
        Task<List<DiaryOfflineModel>> getDiariesAsync(int projectId);

        Task<List<DayOfflineModel>> GetDaysAsync(int diaryId, DateTime dateFrom, DateTime dateTo);

        Task<DayOfflineModel> GetDayAsync(int diaryId, DateTime date);
        Task InsertDayAsync(DayOfflineModel entity);
        Task<int> UpdateDayAsync(DayOfflineModel entity);
        Task<int> DeleteDayAsync(DayOfflineModel entity);

        /// <summary>
        /// The Last group of methods (insert, delete one, delete all, list) works on a list of
        /// recent diaries; GetLastListAsync takes the number of items wanted.
        /// </summary>
        Task<int> InsertLastAsync(DiaryOfflineModel diary);
        Task<int> DeleteLastAsync(DiaryOfflineModel diary);
        Task DeleteAllLastAsync();
        Task<List<DiaryOfflineModel>> GetLastListAsync(int count);
        /// <summary>
        /// GetAuthorizedPersonAsync is overloaded: one form looks up by model and the other by id.
        /// </summary>
        Task<AuthorizedPersonOfflineModel> GetAuthorizedPersonAsync(AuthorizedPersonOfflineModel authorizedPerson);
        Task<List<AuthorizedPersonOfflineModel>> GetAuthorizedPeopleAsync(int diaryId);
        Task<AuthorizedPersonOfflineModel> GetAuthorizedPersonAsync(int authorizedPersonId);
        Task InsertAuthorizedPersonAsync(AuthorizedPersonOfflineModel authorizedPerson);

        Task DeletePartnerHistoryAsync(Diary diary);
        Task InsertPartnerHistoryAsync(PartnerHistoryOfflineModel partnerHistorOfflineModel);
        Task<List<PartnerHistoryOfflineModel>> GetPartnerHistoryAsync(Diary diary);
    }
}
