/*
 * Stores plant headers per section and day in the local SQLite store and writes plant entries one
 * by one, with no child rows of their own to manage. DeleteDayDataAsync removes a day's entries
 * and then its header. It also offers lookups built from past entries in a section: distinct crew
 * names, and name, crew and contractor triples. Both are filtered by a case-insensitive prefix
 * under the current UI culture. The change queries mark a section changed when either its header
 * or one of its entries is not Unchanged, and GetChangedHeaders filters headers in memory.
 */
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Plant;
using Serilog;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{

    public class PlantRepository : RepositoryAsync<PlantHeaderOfflineModel>, IRepositoryAsync<PlantHeaderOfflineModel>, IPlantRepository
    {
        public PlantRepository(ISQLiteDBConnection database) : base(database)
        {
        }

        /// <summary>
        /// Returns null when no header matches; relationships load only when withChildren is true.
        /// </summary>
        public async Task<PlantHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true)
        {
            var header = await Get(p => p.SectionId == sectionId && p.Date == date);
            if (withChildren)
            {
                if (header != null)
                {
                    await Database.GetChildrenAsync(header);
                }
            }
            return header;
        }

        public async Task<int> InsertEntryAsync(PlantEntryOfflineModel entity)
        {
            return await Database.InsertOrReplaceAsync(entity);
        }

        public async Task<int> UpdateEntryAsync(PlantEntryOfflineModel entity)
        {
            return await Database.UpdateAsync(entity);
        }

        public async Task<int> DeleteEntryAsync(PlantEntryOfflineModel entity)
        {
            return await Database.DeleteAsync(entity);
        }
        /// <summary>
        /// Entries are deleted one by one by id and the header after them. With no header found,
        /// the delete targets the id that SectionDateToId.ToInt gives for this section and date.
        /// </summary>
        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            var header = await GetHeaderAsync(section.Id, date);
            if (header != null)
            {
                if (header.PlantEntries != null)
                {
                    foreach (var entry in header.PlantEntries)
                    {
                        await Database.DeleteAsync<PlantEntryOfflineModel>(entry.Id);
                    }
                }
                await Database.DeleteAsync<PlantHeaderOfflineModel>(header.Id);
            }
            else
            {
                await Database.DeleteAsync<PlantHeaderOfflineModel>(SectionDateToId.ToInt(section.Id, date));
            }
        }

        public async Task<PlantEntryOfflineModel> GetEntryAsync(int id)
        {
            return await Database.GetAsync<PlantEntryOfflineModel>(id);
        }

        /// <summary>
        /// With allRecords set, every non-empty crew name used in the section is returned.
        /// Otherwise only names starting with crew are returned, ignoring case, so "ab" matches
        /// "Abbott". A null crew makes StartsWith throw.
        /// </summary>
        public async Task<List<string>> GetCrewsHistoryAsync(Section section, string crew, bool allRecords)
        {
            if (allRecords)
            {
                return (await Database.QueryAsync<CrewQueryResult>("select DISTINCT crew from PlantEntryOfflineModel e ,PlantHeaderOfflineModel h where h.SectionId = ? and h.id=e.PlantHeaderId",
                     section.Id)).Where(p => !string.IsNullOrEmpty(p.Crew)).Select(x => x.Crew)
                    .ToList();
            }
            else
            {

                var query = await Database.QueryAsync<CrewQueryResult>("select DISTINCT crew from PlantEntryOfflineModel e ,PlantHeaderOfflineModel h where h.SectionId = ? and h.id=e.PlantHeaderId",
                     section.Id);
                var culture = CultureInfo.CurrentUICulture;
                try
                {
                    return query.Where(p => !string.IsNullOrEmpty(p.Crew)).Select(x=>x.Crew)
                        .Where(p => p.StartsWith(crew, true, culture)).ToList();
                }
                catch (Exception e)
                {
                    throw e;
                }
               
            }
        }

        /// <summary>
        /// Receives the single crew column of the distinct crew query.
        /// </summary>
        private sealed class CrewQueryResult
        {
            public string Crew { get; set; }
        }

        /// <summary>
        /// The cases are the same as for other entries: all sections, one section, or one section
        /// and date. Any exception in the last case yields null, including a null section passed
        /// with a date.
        /// </summary>
        public async Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date)
        {
            if (section == null&&date==null)
            {
                return await Database.QueryScalarsAsync<int>(
                    "select e.id from PlantEntryOfflineModel  e ,PlantHeaderOfflineModel h where h.id=e.PlantHeaderId and e.editstate<>? order by h.Date",
                    EditState.Unchanged);
            }
            else if (date == null)
            {
                return await Database.QueryScalarsAsync<int>(
                    "select e.id from PlantEntryOfflineModel e ,PlantHeaderOfflineModel h where h.id=e.PlantHeaderId and e.editstate<>? and h.SectionId = ? order by h.Date",
                    EditState.Unchanged, section.Id);
            }
            else
            {
                try
                {
                    return await Database.QueryScalarsAsync<int>(
                        "select e.id from PlantEntryOfflineModel e ,PlantHeaderOfflineModel h where h.id=e.PlantHeaderId and e.editstate<>? and h.SectionId = ? and h.Date=? ",
                        EditState.Unchanged, section.Id, date);
                }
                catch (Exception e)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Rows are distinct triples, so one name can appear several times with different crews or
        /// contractors. They are filtered in memory by a case-insensitive prefix of name.
        /// </summary>
        public async Task<List<PlantEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name)
        {
            var res = await Database.QueryAsync<PlantEntryHistoryModel>("select DISTINCT name, crew, Contractor from PlantEntryOfflineModel e ,PlantHeaderOfflineModel h where h.SectionId = ? and h.id=e.PlantHeaderId",
                      section.Id);
            var culture = CultureInfo.CurrentUICulture;
            return res.Where(p => p.Name.StartsWith(name, true, culture)).ToList();
        }

        /// <summary>
        /// The left join keeps headers that have no entries. For such a header e.editstate is NULL,
        /// the entry test is not true, and only the header's own edit state decides whether the
        /// section is listed.
        /// </summary>
        public async Task<List<SectionOfflineModel>> GetLocalChangedSections()
        {
            List<int> sectionIds = await Database.QueryScalarsAsync<int>(
                "select distinct h.SectionId from PlantHeaderOfflineModel h left join PlantEntryOfflineModel  e on h.id=e.PlantHeaderId where e.editstate<>? or h.editstate<>? order by h.Date",
                EditState.Unchanged, EditState.Unchanged);

            List<SectionOfflineModel> res = new List<SectionOfflineModel>();
            if (sectionIds != null)
            {
                foreach (var sectionId in sectionIds)
                {
                    res.Add(await Database.FindWithChildrenAsync<SectionOfflineModel>(sectionId));
                }
            }

            return res;
        }
        /// <summary>
        /// Loads every header with its children and filters in memory. A null section means headers
        /// from all sections are included.
        /// </summary>
        public async Task<List<PlantHeaderOfflineModel>> GetChangedHeaders(Section section)
        {


            if (section == null)
                return (await Database.GetAllWithChildrenAsync<PlantHeaderOfflineModel>())
                 .Where(p => p.EditState != EditState.Unchanged).ToList();
            else
                return (await Database.GetAllWithChildrenAsync<PlantHeaderOfflineModel>())
                 .Where(p => p.EditState != EditState.Unchanged && p.SectionId == section.Id).ToList();


        }
    }
}
