/*
 * Repository for diaries that also reaches related tables through the same connection: days,
 * authorized people, partner history and the LastDiary recently-used list. Diary lists come from
 * the base GetListAsync, while the other tables are queried directly on Database. InsertLastAsync
 * and GetLastListAsync work as a pair: the first stamps a diary's use time, and the second returns
 * the most recently used diaries that still exist.
 */
namespace JalvaTro.Core.DataProvider
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using JalvaTro.Data;
    using JalvaTro.Data.DbModels;

    using SQLiteNetExtensionsAsync.Extensions;

    public class DiaryRepository : RepositoryAsync<DiaryOfflineModel>, IDiaryRepository
    {
        public DiaryRepository(ISQLiteDBConnection database)
            : base(database)
        {
        }

        public async Task<List<DiaryOfflineModel>> getDiariesAsync(int projectId)
        {
            return await GetListAsync(p => p.ProjectId == projectId);
        }

        public async Task<List<DayOfflineModel>> GetDaysAsync(int diaryId, DateTime dateFrom, DateTime dateTo)
        {
            // Both date bounds are inclusive; the results are copied into a new list.
            var fetchQuery = Database.Table<DayOfflineModel>().Where(p => p.DiaryId == diaryId && p.Date >= dateFrom && p.Date <= dateTo);

            var days = new List<DayOfflineModel>();

            foreach (var day in await fetchQuery.ToListAsync())
            {
                days.Add(day);
            }

            return days;
        }

        public async Task InsertDayAsync(DayOfflineModel entity)
        {
            // InsertOrReplaceWithChildrenAsync from SQLite-Net Extensions replaces any day with
            // the same key and also writes the day's related child objects.
            await Database.InsertOrReplaceWithChildrenAsync(entity);
        }

        public async Task<int> UpdateDayAsync(DayOfflineModel entity)
        {
            return await Database.UpdateAsync(entity);
        }

        public async Task<int> DeleteDayAsync(DayOfflineModel entity)
        {
            return await Database.DeleteAsync(entity);
        }

        public async Task<DayOfflineModel> GetDayAsync(int diaryId, DateTime date)
        {
            // Days are keyed by a composite string: the diary id, a dot, then the date as
            // yyyyMMdd. Diary 12 therefore gives a key starting "12." followed by eight digits.
            // FindAsync returns null when no day matches.
            DayOfflineModel d = await Database.FindAsync<DayOfflineModel>(diaryId + "." + date.ToString("yyyyMMdd"));

            return d == null ? null : d;
        }

        public async Task<int> InsertLastAsync(DiaryOfflineModel diary)
        {
            // Replace rather than insert, so using the same diary again updates its LastUse
            // instead of adding a second row.
            return await Database.InsertOrReplaceAsync(new LastDiary { Id = diary.Id, LastUse = DateTime.Now });
        }

        public async Task<List<DiaryOfflineModel>> GetLastListAsync(int count)
        {
            List<LastDiary> lastList = null;
            try
            {
                // fails if the table does not exist
                lastList = await Database.Table<LastDiary>().ToListAsync();
            }
            catch
            {
                // Creates the table on demand and retries the read; a second failure is not
                // caught.
                await Database.CreateTableAsync<LastDiary>();
                lastList = await Database.Table<LastDiary>().ToListAsync();
            }

            List<DiaryOfflineModel> result = new List<DiaryOfflineModel>();
            // Newest first. count is decremented only after a diary loads, so stale entries do not
            // use up the limit. With count 2 and entries A, B (deleted), C, the result is A, C. A
            // count of 0 or less never reaches 0, so every diary that still exists is returned.
            foreach (LastDiary last in lastList.OrderByDescending(o => o.LastUse).ToList())
            {
                try
                {
                    result.Add(await Database.GetAsync<DiaryOfflineModel>(last.Id));
                    if (--count == 0)
                    {
                        break;
                    }
                }
                catch
                {
                    // the diary may be deleted
                }
            }

            return result;
        }

        public async Task<int> DeleteLastAsync(DiaryOfflineModel entity)
        {
            // The delete matches the object by its primary key, so only Id is set.
            return await Database.DeleteAsync(new LastDiary { Id = entity.Id });
        }

        public async Task DeleteAllLastAsync()
        {
            // Dropping and recreating the table empties it.
            await Database.DropTableAsync<LastDiary>();
            await Database.CreateTableAsync<LastDiary>();
        }

        public async Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson)
        {
            try
            {
                // Reads the AuthorizedPerson table, not AuthorizedPersonOfflineModel. Any failure,
                // including no row for the id, yields null.
                var result = await this.Database.GetAsync<AuthorizedPerson>(authorizedPerson.Id);
                return result.PictureData;
            }
            catch
            {
                return null;
            }
        }

        public async Task<AuthorizedPersonOfflineModel> GetAuthorizedPersonAsync(
            AuthorizedPersonOfflineModel authorizedPerson)
        {
            return await GetAuthorizedPersonAsync(authorizedPerson.Id);
        }

        public async Task InsertAuthorizedPersonAsync(AuthorizedPersonOfflineModel authorizedPerson)
        {
            await Database.InsertOrReplaceAsync(authorizedPerson);
        }

        public async Task<AuthorizedPersonOfflineModel> GetAuthorizedPersonAsync(int authorizedPersonId)
        {
            // GetAsync throws when no row has this id, unlike FindAsync, which returns null.
            return await Database.GetAsync<AuthorizedPersonOfflineModel>(authorizedPersonId);
        }

        public async Task<List<AuthorizedPersonOfflineModel>> GetAuthorizedPeopleAsync(int diaryId)
        {
            var fetchQuery = Database.Table<AuthorizedPersonOfflineModel>().Where(p => p.DiaryId == diaryId);
            var people = new List<AuthorizedPersonOfflineModel>();

            foreach (var person in await fetchQuery.ToListAsync())
            {
                people.Add(person);
            }

            return people;
        }

        public async Task DeletePartnerHistoryAsync(Diary diary)
        {
            // Fully qualified because GalroVan.Data is not imported in this file.
            await Database.Table<GalroVan.Data.PartnerHistoryOfflineModel>().DeleteAsync(p => p.DiaryId == diary.Id);
        }

        public async Task InsertPartnerHistoryAsync(GalroVan.Data.PartnerHistoryOfflineModel partnerHistorOfflineModel)
        {
            await Database.InsertAsync(partnerHistorOfflineModel);
        }

        public async Task<List<GalroVan.Data.PartnerHistoryOfflineModel>> GetPartnerHistoryAsync(Diary diary)
        {
            return await Database.Table<GalroVan.Data.PartnerHistoryOfflineModel>().Where(p => p.DiaryId == diary.Id).ToListAsync();
        }
    }
}
