using System;
using System.Threading.Tasks;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Weather calls against the server, keyed by section and date. PostCreateWeatherAsync returns
    /// an int. PostImportWeatherAsync takes only the section and date, with no header passed in.
    /// DeleteWeatherAsync removes the weather by section and date, so it needs no header argument.
    /// </summary>
    public interface IWeatherApiService : IMyApiService
    {
        /// <summary>
        /// Retrieves the weather async.
        /// </summary>
        /// <returns>The weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<WeatherHeader> GetWeatherAsync(Section section, DateTime date);

        /// <summary>
        /// Retrieves the weather history async.
        /// </summary>
        /// <returns>The weather history async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<WeatherHeader> GetWeatherHistoryAsync(Section section, DateTime date);

        /// <summary>
        /// Posts the create weather async.
        /// </summary>
        /// <returns>The create weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="header">Header.</param>
        Task<int> PostCreateWeatherAsync(Section section, DateTime date, WeatherHeader header);

        /// <summary>
        /// Posts the import weather async.
        /// </summary>
        /// <returns>The import weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task PostImportWeatherAsync(Section section, DateTime date);

        /// <summary>
        /// Updates the weather async.
        /// </summary>
        /// <returns>The weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="header">Header.</param>
        Task PutUpdateWeatherAsync(Section section, DateTime date, WeatherHeader header);

        /// <summary>
        /// Deletes the weather async.
        /// </summary>
        /// <returns>The weather async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task DeleteWeatherAsync(Section section, DateTime date);
    }
}
