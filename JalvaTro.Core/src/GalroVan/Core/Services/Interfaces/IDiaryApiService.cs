/*
 * Declares the server calls for diaries on top of IMyApiService. It reads diaries, authorized
 * persons and their pictures, downloads and uploads a diary day as file content, and sets per-day
 * non-working flags, user locks and notes. It also reads days over a date range, weather alerts
 * and partner history, and copies sections between days.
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
    public interface IDiaryApiService : IMyApiService
    {
        Task<Diary> GetDiaryAsync(int projectId, int id);

        Task<List<Diary>> GetDiariesAsync(Project project);

        Task<AuthorizedPerson> GetAuthorizedPersonAsync(int id);

        Task<List<AuthorizedPerson>> GetAuthorizedPersonsAsync(Diary diary);

        Task<byte[]> GetAuthorizedPersonPictureDataAsync(AuthorizedPerson authorizedPerson);

        /// <summary>
        /// Returns raw bytes, while IDiaryService.DownloadDiaryDayAsync returns a Stream.
        /// </summary>
        Task<byte[]> DownloadDiaryDayAsync(Diary diary, DateTime date, bool forSigning, CancellationToken cancellationToken);

        Task UploadDiaryDayAsync(Diary diary, DateTime date, DateTime fileUpdatedAt, string fileName, Stream stream);

        /// <summary>
        /// Takes a from date and an optional to date, while IDiaryService.SetDiaryNonWorkingDay
        /// takes a single date.
        /// </summary>
        Task SetDiaryNonWorkingDay(Diary diary, DateTime fromDate, DateTime? toDate, bool nonWorkingDay);

        Task SetDiaryDayUserLock(Diary diary, DateTime date, bool lockValue);

        Task SetDiaryDayNotes(Diary diary, DateTime date, string publicNote, string privateNote);

        /// <summary>
        /// refreshLocalData defaults to true here, but to false on IDiaryService.GetDiaryDaysAsync.
        /// </summary>
        Task<List<Day>> GetDiaryDaysAsync(int projectId, int diaryId, DateTime fromDate, DateTime toDate, bool refreshLocalData = true);

        /// <summary>
        /// Takes a diary id, while IDiaryService.GetWeatherAlerts takes a Project.
        /// </summary>
        Task<List<WeatherAlert>> GetWeatherAlerts(int diaryId);

        Task<List<string>> GetPartnerHistoryAsync(int projectId, int id);

        Task<List<string>> GetPartnerHistoryAsync(Diary diary);

        /// <summary>
        /// Unless told otherwise, attachments are copied and CopyEntriesAuthorOption.All is used;
        /// the result is an int.
        /// </summary>
        Task<int> CopySectionDay(Diary diary, List<int> sectionIds, DateTime dateFrom, DateTime dateTo, bool copyWithAttachments = true, CopyEntriesAuthorOption copyEntriesAuthorOption = CopyEntriesAuthorOption.All);

        Task<AuthorizedPerson> GetCurrentLoggedAuthorizedPerson(Diary diary);
    }
}
