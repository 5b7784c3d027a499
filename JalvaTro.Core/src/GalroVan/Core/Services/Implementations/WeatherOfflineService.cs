/*
 * Stores and reads weather headers together with their entries offline, through a repository and
 * WeatherMapper. A header whose Id is 0 gets local ids for itself and for each of its entries
 * before mapping. Storing deletes the existing header record and then inserts the header with its
 * children. Reads throw NotFoundOfflineException when nothing is found, and changed-header and
 * changed-section queries are mapped back to domain objects.
 */
using System;
using JalvaTro.Data;
using JalvaTro.Data.Models;
using System.Threading.Tasks;
using GalroVan.Data;
using System.Collections.Generic;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Classes;
using JalvaTro.Core.DataProvider;

namespace GalroVan.Core.Services.Implementations
{
    public class WeatherOfflineService : IWeatherOfflineService
    {
        private IWeatherRepository repository { get; set; }
        /// <summary>
        /// Supplies ids only for headers stored with Id 0 and for their entries.
        /// </summary>
        private LocalIdGenerator localIdGenerator;

        public WeatherOfflineService(
            IWeatherRepository repository,
            LocalIdGenerator localIdGenerator)
        {
            this.repository = repository;
            this.localIdGenerator = localIdGenerator;
        }

        public async Task<WeatherHeader> GetWeatherAsync(Section section, DateTime date)
        {
            var weatherHeader = await repository.findWeatherHeaderAsync(
                section.Id,
                date);

            if (weatherHeader == null)
            {
                // A missing header for that section and date becomes an exception instead of a
                // null result.
                throw new NotFoundOfflineException();
            }

            return WeatherMapper.Map(new WeatherHeader(), weatherHeader, section);
        }

        public async Task<int> StoreWeatherAsync(
            WeatherHeader weatherHeader)
        {
            // New entry ids are assigned only when the header itself is new; a header that already
            // has an id keeps its entries' ids as they are.
            if (weatherHeader.Id == 0)
            {
                weatherHeader.Id = localIdGenerator.GetId();
                    
                foreach (var weatherEntry in weatherHeader.WeatherEntries)
                {
                    weatherEntry.Id = localIdGenerator.GetId();
                }
            }

            var weatherOfflineHeader = WeatherMapper.Map(new WeatherHeaderOfflineModel(), weatherHeader);
            // The header is deleted before the insert with children, using the same true flag that
            // DeleteWeatherAsync passes.
            await repository.DeleteAsync(weatherOfflineHeader, true);
            await repository.InsertWithChildrenAsync(weatherOfflineHeader);

            // Returns the Id of the mapped model after the insert, so the caller can learn the id
            // assigned above.
            return weatherOfflineHeader.Id;
        }

        public async Task DeleteWeatherAsync(WeatherHeader weatherHeader)
        {
            var weatherOfflineHeader = WeatherMapper.Map(new WeatherHeaderOfflineModel(), weatherHeader);

            // Any exception from the delete is swallowed, so callers never see a failure from this
            // method.
            try
            {
                await repository.DeleteAsync(weatherOfflineHeader, true);
            }
            catch (Exception)
            {
                //ignored
            }
        }

        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            await repository.DeleteDayDataAsync(date, section);
        }

        public async Task<List<WeatherHeader>> GetChangedHeaders(Section section = null)
        {
            var databaseHeaders = await repository.GetChangedHeaders(section);
            var changedHeaders = new List<WeatherHeader>();
            foreach (var databaseHeader in databaseHeaders)
            {
                // Each result is mapped with the given section, which is null when no filter was
                // passed.
                changedHeaders.Add(WeatherMapper.Map(new WeatherHeader(), databaseHeader, section));
            }
            return changedHeaders;
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            var localSections = await repository.GetLocalChangedSections();
            return SectionMapper.Map(new List<Section>(), localSections);
        }
    }
}
