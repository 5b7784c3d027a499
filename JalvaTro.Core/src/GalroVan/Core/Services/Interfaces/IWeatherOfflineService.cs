using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Local weather store. StoreWeatherAsync returns an int. DeleteDayDataAsync takes its
    /// arguments as date first and then section. GetChangedHeaders accepts a null section.
    /// </summary>
    public interface IWeatherOfflineService : IBaseSyncOfflineService
    {
        Task<WeatherHeader> GetWeatherAsync(Section section, DateTime date);

        Task<int> StoreWeatherAsync(WeatherHeader weatherHeader);

        Task DeleteWeatherAsync(WeatherHeader weatherHeader);

        Task DeleteDayDataAsync(DateTime date, Section section);

        /// <summary>
        /// Gets the changed headers.
        /// </summary>
        /// <returns>The changed headers.</returns>
        /// <param name="section">Section.</param>
        Task<List<WeatherHeader>> GetChangedHeaders(Section section = null);

        /// <summary>
        /// Gets the local changed sections async.
        /// </summary>
        /// <returns>The local changed sections async.</returns>
        Task<List<Section>> GetLocalChangedSections();
    }
}
