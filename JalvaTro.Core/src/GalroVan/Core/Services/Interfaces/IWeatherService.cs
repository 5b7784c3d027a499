using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Combined weather service. DeleteWeatherHeader returns a bool, and it is the only write
    /// method here that takes a RequiredDataSource. Create, update and import have no data-source
    /// parameter. GetWeatherHistoryAsync always takes a section and a date.
    /// SyncLocalHeaderIfConnected accepts a null date and an optional progress callback, and it
    /// returns a list of RecordSyncResultInfo.
    /// </summary>
    public interface IWeatherService : IMyDataService
    {
        /// <summary>
        /// Retrieves the weather async.
        /// </summary>
        /// <returns>The weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<WeatherHeader> GetWeatherAsync(Section section, DateTime date,
                                            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Retrieves the weather history async.
        /// </summary>
        /// <returns>The weather history async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<WeatherHeader> GetWeatherHistoryAsync(Section section, DateTime date);

        /// <summary>
        /// Creates the weather header async.
        /// </summary>
        /// <returns>The weather header async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="weatherHeader">Weather header.</param>
        Task<int> CreateWeatherHeader(Section section, DateTime date, WeatherHeader weatherHeader);

        /// <summary>
        /// Updates the weather header async.
        /// </summary>
        /// <returns>The weather header async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="weatherHeader">Weather header.</param>
        Task UpdateWeatherHeader(Section section, DateTime date, WeatherHeader weatherHeader);

        /// <summary>
        /// Posts the import weather async.
        /// </summary>
        /// <returns>The import weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task PostImportWeatherAsync(Section section, DateTime date);
        /// <summary>
        /// Deletes the weather header async.
        /// </summary>
        /// <returns>The weather header async.</returns>
        /// <param name="weatherHeader">Weather header.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<bool> DeleteWeatherHeader(WeatherHeader weatherHeader, Section section, DateTime date,
                                       RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Deletes the local day data async.
        /// </summary>
        /// <returns>The local day data async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task DeleteLocalDayDataAsync(Section section, DateTime date);


        /// <summary>
        /// Whether the header is changed offline
        /// </summary>
        /// <returns>The local header changed async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<bool> IsLocalHeaderChanged(Section section, DateTime date);

        /// <summary>
        /// Synchronizations the local header if connected.
        /// </summary>
        /// <returns>The local header if connected.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date</param>
        /// <param name="callBackMessageAction">Call back message action.</param>
        Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        /// <summary>
        /// Gets the local changed headers async.
        /// </summary>
        /// <returns>The local changed headers async.</returns>
        /// <param name="section">Section.</param>
        Task<List<WeatherHeader>> GetLocalChangedHeaders(Section section = null);

        /// <summary>
        /// Gets the local changed sections async.
        /// </summary>
        /// <returns>The local changed sections async.</returns>
        Task<List<Section>> GetLocalChangedSections();
    }
}
