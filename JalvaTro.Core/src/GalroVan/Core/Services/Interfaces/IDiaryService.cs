/*
 * Declares the single diary interface for callers. Reads take a RequiredDataSource to choose where
 * data comes from, while writes such as uploads, day flags, notes and section copies offer no
 * source choice. It also exposes the Last diary list, weather alerts per project and a
 * SyncLocalDay call for one date.
 */
using GalroVan.Core.Rest.Implementations;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Facade over the API and offline diary services. Most reads default to
    /// RequiredDataSource.ServerFirst, but person pictures default to Server.
    /// </summary>
    public interface IDiaryService : IMyDataService
    {
        Task<Diary> GetDiaryAsync(int projectId, int id, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<List<Diary>> GetDiariesAsync(Project project, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<List<AuthorizedPerson>> GetAuthorizedPeopleAsync(Diary diary, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson, RequiredDataSource requiredServerData = RequiredDataSource.Server);

        /// <summary>
        /// Returns a Stream where IDiaryApiService returns a byte array; forSigning defaults to
        /// false and cancellation is optional.
        /// </summary>
        Task<Stream> DownloadDiaryDayAsync(Diary diary, DateTime date, bool forSigning = false, CancellationToken cancellationToken = default);

        Task UploadDiaryDayAsync(Diary diary, DateTime date, DateTime fileUpdatedAt, string fileName, Stream stream);

        /// <summary>
        /// Takes one date, while IDiaryApiService.SetDiaryNonWorkingDay takes a from date and an
        /// optional to date.
        /// </summary>
        Task SetDiaryNonWorkingDay(Diary diary, DateTime date, bool nonWorkingDay);

        Task SetDiaryDayUserLock(Diary diary, DateTime date, bool lockValue);

        Task SetDiaryDayNotes(Diary diary, DateTime date, string publicNote, string privateNote);

        /// <summary>
        /// refreshLocalData defaults to false here but to true on IDiaryApiService and
        /// IDiaryOfflineService, so callers passing no value get different behaviour through this
        /// interface.
        /// </summary>
        Task<List<Day>> GetDiaryDaysAsync(Diary diary, DateTime fromDate, DateTime toDate, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool refreshLocalData = false);

        /// <summary>
        /// Returns a single Day for one date; generateOfflineDay defaults to false.
        /// </summary>
        Task<Day> GetDiaryDayAsync(Diary diary, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool refreshLocalData = false, bool generateOfflineDay = false);

        Task<int> InsertLastAsync(Diary diary);

        Task<List<Diary>> GetLastDiariesAsync(int count);

        Task<int> DeleteLastAsync(Diary entity);

        Task DeleteAllLastAsync();

        /// <summary>
        /// Takes a Project, while IDiaryApiService.GetWeatherAlerts takes a diary id.
        /// </summary>
        Task<List<WeatherAlert>> GetWeatherAlerts(Project project);

        Task<List<string>> GetPartnerHistoryAsync(Diary diary);

        /// <summary>
        /// Same defaults as IDiaryApiService.CopySectionDay: attachments copied and
        /// CopyEntriesAuthorOption.All.
        /// </summary>
        Task<int> CopySectionDay(Diary diary, List<int> sectionIds, DateTime dateFrom, DateTime dateTo, bool copyWithAttachments = true, CopyEntriesAuthorOption copyEntriesAuthorOption = CopyEntriesAuthorOption.All);

        Task<AuthorizedPerson> GetCurrentLoggedAuthorizedPerson(Diary diary);

        Task<Day> SyncLocalDay(Diary diary, DateTime date);
    }
}
