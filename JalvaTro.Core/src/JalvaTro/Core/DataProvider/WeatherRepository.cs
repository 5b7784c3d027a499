/*
 * Stores weather headers with their entries per section and day, and supports deleting a day's
 * data, finding a header by section and date, and listing headers and sections with local edits.
 * Lookups reuse the base repository's reads, while deletes go straight to the connection by
 * primary key, without the base class's retry.
 */
namespace JalvaTro.Core.DataProvider
{
    using JalvaTro.Data;
    using SQLiteNetExtensionsAsync.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using GalroVan.Data;
    using GalroVan.Data.Classes;

    public class WeatherRepository : RepositoryAsync<WeatherHeaderOfflineModel>, IRepositoryAsync<WeatherHeaderOfflineModel>, IWeatherRepository
    {
        public WeatherRepository(ISQLiteDBConnection database) : base(database)
        {

        }
        /// <summary>
        /// When the header is found, its entries are deleted by id first, then the header; if not,
        /// a delete is still issued for the key SectionDateToId.ToInt builds from the section id
        /// and date, which removes nothing when no such row exists.
        /// </summary>
        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            var header = await findWeatherHeaderAsync(section.Id, date);

            if (header != null)
            {
                if (header.WeatherEntries != null)
                {
                    // delete the detail items
                    foreach (var item in header.WeatherEntries)
                    {
                        await this.Database.DeleteAsync<WeatherEntryOfflineModel>(item.Id);
                    }
                }

                await this.Database.DeleteAsync<WeatherHeaderOfflineModel>(header.Id);
            }
            else
            {
                await this.Database.DeleteAsync<WeatherHeaderOfflineModel>(SectionDateToId.ToInt(section.Id, date));
            }



        }

        /// <summary>
        /// The date must equal the stored value exactly, time part included, since the predicate
        /// compares with ==.
        /// </summary>
        public async Task<WeatherHeaderOfflineModel> findWeatherHeaderAsync(int sectionId, DateTime date)
        {
            var result = await this.Get(p => p.SectionId == sectionId && p.Date == date);

            if (result != null)
            {
                await this.Database.GetChildrenAsync(result);
            }

            return result;
        }

        /// <summary>
        /// Loads every header with children and filters in memory; a null section returns the
        /// changed headers of all sections.
        /// </summary>
        public async Task<List<WeatherHeaderOfflineModel>> GetChangedHeaders(Section section)
        {
            if (section == null)
                return (await this.GetWithChildrenAsync())
                    .Where(p => p.EditState != EditState.Unchanged)
                    .ToList();

            return (await this.GetWithChildrenAsync())
                .Where(p => p.SectionId == section.Id && p.EditState != EditState.Unchanged)
                .ToList();
        }

        public async Task<List<SectionOfflineModel>> GetLocalChangedSections()
        {
            // The ? placeholder is bound to EditState.Unchanged, so the query returns each section
            // id that has at least one header in another edit state.
            var lst = await Database.QueryScalarsAsync<int>("select distinct h.SectionId from WeatherHeaderOfflineModel h where h.editstate<>? order by h.Date", EditState.Unchanged);
            var res = new List<SectionOfflineModel>();
            if (lst != null)
            {
                foreach (int lstItem in lst)
                {
                    // The section is read with its fields and settings; an id with no row gives null,
                    // so a header pointing at a deleted section makes the call fail when it is mapped.
                    res.Add(await Database.FindWithChildrenAsync<SectionOfflineModel>(lstItem));
                }
            }

            return res;
        }
    }

}
