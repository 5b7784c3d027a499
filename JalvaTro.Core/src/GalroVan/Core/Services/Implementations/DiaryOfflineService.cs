/*
 * Reads and writes diaries and their related records in local offline storage through an
 * IDiaryRepository. The mapper classes translate between the app models (Diary, Day,
 * AuthorizedPerson) and their offline models. Each read maps stored records into fresh model
 * objects, and each write maps the model into a new offline model and hands it to the repository.
 * A separate set of "last" diaries is kept apart from the main diary records, and loading it uses
 * the injected project service to attach each diary's Project. Storing a day carries over the
 * stored LastFullRefresh, and partner history for a diary is replaced as a whole on each store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.OfflineDataProvider.Repository;
using JalvaTro.Data;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.DataProvider;
using GalroVan.Data;
using JalvaTro.Data.DbModels;
using GalroVan.Data.Models;

namespace GalroVan.Core.Services.Implementations
{
    public class DiaryOfflineService : IDiaryOfflineService
    {
        private IDiaryRepository repository { get; set; }
        /// <summary>
        /// Used by GetLastDiariesAsync to fill the Project of each recent diary, since the mapped
        /// diary carries only its ProjectId.
        /// </summary>
        private IProjectOfflineService projectOfflineService;
        public DiaryOfflineService(IDiaryRepository repository, IProjectOfflineService projectOfflineService)
        {
            this.repository = repository;
            this.projectOfflineService = projectOfflineService;
        }

        public async Task<Diary> GetDiaryAsync(int id)
        {
            var dm = await repository.GetAsync(id);
            return DiaryMapper.Map(new Diary(), dm);
        }

        public async Task<List<Diary>> GetDiariesAsync(Project project)
        {
            // Loads every stored diary and filters by project in memory, ordered by Id so the list
            // order is stable; the caller's project instance is reused as each diary's Project
            // instead of being reloaded.
            var diaryOfflineModels = (await repository.GetAsync()).Where(p => p.ProjectId == project.Id).OrderBy(o => o.Id).ToList();

            var resultList = new List<Diary>();
            foreach (var item in diaryOfflineModels)
            {
                resultList.Add(DiaryMapper.Map(new Diary { Project = project }, item));
            }
            return resultList;

        }

        public async Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson)
        {
            var person = await repository.GetAuthorizedPersonAsync(authorizedPerson.Id);
            // A missing person, a null picture and an empty array all raise the same
            // NotFoundOfflineException, so a caller cannot tell these cases apart from the
            // exception alone.
            if (person == null || person.PictureData == null || person.PictureData.Length == 0)
                throw new NotFoundOfflineException();
            return person.PictureData;
        }
        /// <summary>
        /// Throws when no person with this id is stored.
        /// </summary>
        public async Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id)
        {
            var person = await repository.GetAuthorizedPersonAsync(id);
            return AuthorizedPersonMapper.Map(new AuthorizedPerson(), person);
        }
        public async Task<Diary> StoreDiaryAsync(Diary diary)
        {
            // Returns the same Diary instance it was given; only the mapped copy is written.
            await repository.InsertAsync(DiaryMapper.Map(new DiaryOfflineModel(), diary));
            return diary;

        }
        public async Task<List<Diary>> StoreDiariesAsync(List<Diary> diaries)
        {
            // Stores one diary at a time in list order and writes each result back; since
            // StoreDiaryAsync returns its argument, the list holds the same instances afterward.
            for (int i = 0; i < diaries.Count; i++)
            {
                diaries[i] = await StoreDiaryAsync(diaries[i]);
            }
            return diaries;
        }
        public async Task<List<Diary>> GetLastDiariesAsync(int count)
        {
            await Task.Delay(500);
            var diaryOfflineModels = await repository.GetLastListAsync(count);
            var result = new List<Diary>();
            foreach (var diaryOfflineModel in diaryOfflineModels)
            {
                var diary = DiaryMapper.Map(new Diary(), diaryOfflineModel);
                // Each diary costs one project lookup, awaited in sequence, so loading five recent
                // diaries means five project reads.
                diary.Project = await projectOfflineService.GetProjectAsync(diary.ProjectId);
                result.Add(diary);
            }
            return result;
        }
        public async Task<int> DeleteLastAsync(Diary entity)
        {
            return await repository.DeleteLastAsync(DiaryMapper.Map(new DiaryOfflineModel(), entity));
        }

        public async Task DeleteAllLastAsync()
        {
            await repository.DeleteAllLastAsync();
        }

        public async Task<int> InsertLastAsync(Diary diary)
        {
            return await repository.InsertLastAsync(DiaryMapper.Map(new DiaryOfflineModel(), diary));
        }

        public async Task StoreDiaryDayAsync(Day day)
        {
            // Mapped before the lookup so an existing record's LastFullRefresh can be copied onto
            // it and carried into the insert.
            var storedDay = DayMapper.Map(new DayOfflineModel(), day);
            // Any failure of the lookup is swallowed, so the day is still inserted, just without a
            // carried-over refresh time.
            try
            {
                var u = await repository.GetDayAsync(day.DiaryId, day.Date);
                if (u != null)
                    storedDay.LastFullRefresh = u.LastFullRefresh;
            }
            catch { }

            await repository.InsertDayAsync(storedDay);
        }

        public async Task<List<Day>> GetDiaryDaysAsync(Diary diary, DateTime fromDate, DateTime toDate)
        {
            List<Day> res = new List<Day>();
           
                var userOfflines = await repository.GetDaysAsync(diary.Id, fromDate, toDate);
                // A null or empty result becomes NotFoundOfflineException rather than an empty
                // list, so callers must catch it to treat "no days in range" as a miss.
                if (userOfflines != null && userOfflines.Count > 0)
                {
                    foreach (var offlineDay in userOfflines)
                    {
                        var day = DayMapper.Map(new Day(), offlineDay);
                        res.Add(day);
                    }
                }
                else
                    throw new NotFoundOfflineException();

                return res;
           

           
        }
        public async Task<List<AuthorizedPerson>> GetAuthorizedPeopleAsync(Diary diary)
        {
            var authPeople = await repository.GetAuthorizedPeopleAsync(diary.Id);

           
            List<AuthorizedPerson> resAuthorizedPeople = new List<AuthorizedPerson>();
            // A null result from the repository yields an empty list rather than an exception,
            // unlike the day lookup above.
            if (authPeople != null)
            {
                foreach (var authorizedPerson in authPeople)
                {
                    resAuthorizedPeople.Add(AuthorizedPersonMapper.Map(new AuthorizedPerson(), authorizedPerson));
                }
            }

          
            return resAuthorizedPeople;
        }
        public async Task<List<AuthorizedPerson>> StoreAuthorizedPeopleAsync(List<AuthorizedPerson> authorizedPeople)
        {
            // A null argument is returned as null with nothing stored.
            if (authorizedPeople != null)
            {
                foreach (var authorizedPerson in authorizedPeople)
                {
                    var authorizedPersonOffline = AuthorizedPersonMapper.Map(new AuthorizedPersonOfflineModel(), authorizedPerson);
                    await repository.InsertAuthorizedPersonAsync(authorizedPersonOffline);
                }
            }
            return authorizedPeople;
        }

        #region Redesign new

        public async Task<List<DayOfflineModel>> GetOfflineDiaryDaysAsync(
            int diaryId,
            DateTime fromDate,
            DateTime toDate,
            bool refreshLocalData = true)
        {
            // Returns the offline day models as stored, without mapping them to Day.
            var offlineDays = await repository.GetDaysAsync(diaryId, fromDate, toDate);
            return offlineDays;
        }

        public async Task UpdateLastDayRefreshAsync(Day day, DateTime date)
        {
            // The date is placed on the target model before the day's fields are mapped onto it,
            // and the result is sent as an update of the stored day.
            await repository.UpdateDayAsync(JalvaTro.Data.DbModels.DayMapper.Map(
                new DayOfflineModel { LastFullRefresh = date},
                day));
        }

        #endregion

        #region Day partners

        public async Task<List<string>> GetPartnerHistoryAsync(Diary diary)
        {
            var partners = await repository.GetPartnerHistoryAsync(diary);
            // Only the partner names are returned, in the order the repository gives them.
            return  partners.Select(x => x.Partner).ToList();
        }

        public async Task StorePartnerHistoryAsync(Diary diary, List<string> partners)
        {
            // Deleting first makes this a full replacement, so names left out of the new list no
            // longer appear in the diary's history.
            await repository.DeletePartnerHistoryAsync(diary);
            foreach (var partner in partners)
            {
                await repository.InsertPartnerHistoryAsync(new PartnerHistoryOfflineModel
                {
                    DiaryId = diary.Id,
                    Partner = partner
                });
            }
        }

        #endregion
    }
}
