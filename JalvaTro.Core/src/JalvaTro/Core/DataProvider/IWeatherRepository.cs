/*
 * Extends the generic async repository for offline weather headers with lookup by section id and
 * date, deletion of a day's data, and queries for locally changed headers and sections.
 */
using System;
using JalvaTro.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;

namespace JalvaTro.Core.DataProvider
{
    public interface IWeatherRepository: IRepositoryAsync<WeatherHeaderOfflineModel>
    {
        Task<WeatherHeaderOfflineModel> findWeatherHeaderAsync(int sectionID, DateTime date);
        Task DeleteDayDataAsync(DateTime date, Section section);
        Task<List<WeatherHeaderOfflineModel>> GetChangedHeaders(Section section);
        Task<List<SectionOfflineModel>> GetLocalChangedSections();
    }
}
