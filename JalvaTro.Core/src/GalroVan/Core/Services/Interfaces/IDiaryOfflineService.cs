/*
 * Declares local storage for diaries on top of IBaseSyncOfflineService. It stores and reads
 * diaries, authorized people and their pictures, days and DayOfflineModel rows over a date range,
 * and partner history per diary. The Last methods keep a separate diary list: insert one, read by
 * count, delete one or delete all.
 */
using JalvaTro.Core.DataProvider;
using JalvaTro.Data;
using JalvaTro.Data.DbModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IDiaryOfflineService : IBaseSyncOfflineService
    {
        Task<Diary> GetDiaryAsync(int id);

        Task<List<Diary>> GetDiariesAsync(Project project);

        Task<Diary> StoreDiaryAsync(Diary diary);

        Task<List<Diary>> StoreDiariesAsync(List<Diary> diaries);

        Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id);

        /// <summary>
        /// refreshLocalData defaults to true, as on IDiaryApiService.
        /// </summary>
        Task<List<DayOfflineModel>> GetOfflineDiaryDaysAsync(int diaryId, DateTime fromDate, DateTime toDate, bool refreshLocalData = true);

        Task UpdateLastDayRefreshAsync(Day day, DateTime date);

        Task<List<AuthorizedPerson>> GetAuthorizedPeopleAsync(Diary diary);

        Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson);

        Task<int> InsertLastAsync(Diary diary);

        Task<List<Diary>> GetLastDiariesAsync(int count);

        Task<int> DeleteLastAsync(Diary entity);

        Task DeleteAllLastAsync();

        Task StoreDiaryDayAsync(Day day);

        Task<List<Day>> GetDiaryDaysAsync(Diary diary, DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Returns the stored list, which callers can use in place of the list they passed in.
        /// </summary>
        Task<List<AuthorizedPerson>> StoreAuthorizedPeopleAsync(List<AuthorizedPerson> result);

        Task<List<string>> GetPartnerHistoryAsync(Diary diary);

        Task StorePartnerHistoryAsync(Diary diary, List<string> partners);
    }
}
