/*
 * Handles materials the same way the labour repository handles labour: one
 * MaterialHeaderOfflineModel per section and date owns MaterialEntryOfflineModel rows linked by
 * MaterialHeaderId in the local SQLite store. The base repository supplies header lookups; entry
 * writes, day deletion and the history and change queries use the shared Database connection
 * directly. Rows count as changed when their EditState is anything but Unchanged, which is what
 * the changed-ids, changed-sections and changed-headers queries select. Unit and name suggestions
 * fetch DISTINCT values for one section in SQL and apply the prefix filter in memory.
 */
using GalroVan.Data.Classes;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    public class MaterialRepository : RepositoryAsync<MaterialHeaderOfflineModel>, IMaterialRepository
    {
        #region Properties



        #endregion

        #region Constructor
        public MaterialRepository(ISQLiteDBConnection database) : base(database)
        {
        }
        #endregion
        #region Methods

        #region Header
        public async Task<MaterialHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true)
        {
            // Exact DateTime equality picks the header, so the time part of date counts; the
            // result is null when no header matches.
            var header = await Get(p => p.SectionId == sectionId && p.Date == date);
            if (withChildren && header != null)
                await Database.GetChildrenAsync(header);
            return header;
        }
        #endregion

        #region Entry

        public async Task<int> InsertEntryAsync(MaterialEntryOfflineModel entity)
        {
            // A row with the same primary key is replaced, so this doubles as an upsert; the
            // affected row count is returned.
            return await Database.InsertOrReplaceAsync(entity);
        }
        public async Task<int> UpdateEntryAsync(MaterialEntryOfflineModel entity)
        {
            return await Database.UpdateAsync(entity);
        }
        public async Task<int> DeleteEntryAsync(MaterialEntryOfflineModel entity)
        {
            return await Database.DeleteAsync(entity);
        }
        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            // Children are needed here so the entries can be deleted ahead of the header.
            var header = await GetHeaderAsync(section.Id, date);
            if (header != null)
            {
                if(header.MaterialEntries!=null)
                    foreach(var e in header.MaterialEntries)
                    {
                        // Entries go before the header, one delete per id, so none is left
                        // referencing a removed header.
                        await Database.DeleteAsync<MaterialEntryOfflineModel>(e.Id);
                    }
                await Database.DeleteAsync<MaterialHeaderOfflineModel>(header.Id);

            }
            else
                await Database.DeleteAsync<MaterialHeaderOfflineModel>(SectionDateToId.ToInt(section.Id, date));

        }
        public async Task<MaterialEntryOfflineModel> GetEntryAsync(int id)
        {
            return await Database.GetAsync<MaterialEntryOfflineModel>(id);
        }
        public async Task<List<string>> GetUnitsHistory(Section section, string unit, bool allRecords)
        {
            // With allRecords the unit argument is ignored and all distinct non-empty units of the
            // section come back.
            if (allRecords)
                return (await Database.QueryAsync<UnitQueryResult>("select DISTINCT unit from MaterialEntryOfflineModel e ,MaterialHeaderOfflineModel h where h.SectionId = ? and h.id=e.MaterialHeaderId", section.Id))
                   .Where(p => !string.IsNullOrEmpty(p.Unit)).Select(x => x.Unit).ToList();
 
            var contractors = await Database.QueryAsync<UnitQueryResult>("select DISTINCT unit from MaterialEntryOfflineModel e ,MaterialHeaderOfflineModel h where h.SectionId = ? and h.id=e.MaterialHeaderId", section.Id);
            try {
                var comparer = CultureInfo.CurrentUICulture;
                return contractors
                   .Where(p => !string.IsNullOrEmpty(p.Unit)).Select(x => x.Unit).Where(p => p.StartsWith(unit, true, comparer)).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date)
        {
            // Three cases by argument: neither given selects all changed entries, a section alone
            // filters by SectionId, and both narrow to one header date; only the first two sort by
            // header date.
            if (section == null && !date.HasValue)
                return await Database.QueryScalarsAsync<int>("select e.id from MaterialEntryOfflineModel  e ,MaterialHeaderOfflineModel h where h.id=e.MaterialHeaderId and e.editstate<>? order by h.Date", EditState.Unchanged);
            if (!date.HasValue)
                return await Database.QueryScalarsAsync<int>("select e.id from MaterialEntryOfflineModel e ,MaterialHeaderOfflineModel h where h.id=e.MaterialHeaderId and e.editstate<>? and h.SectionId = ? order by h.Date", EditState.Unchanged, section.Id);
            try
            {
                // A null section with a date fails on section.Id inside this try and yields null
                // instead of a list.
                return await Database.QueryScalarsAsync<int>("select e.id from MaterialEntryOfflineModel e ,MaterialHeaderOfflineModel h where h.id=e.MaterialHeaderId and e.editstate<>? and h.SectionId = ? and h.Date=? ", EditState.Unchanged, section.Id, date);


            }
            catch (Exception)
            {

                return null;

            }
        }
        public async Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name)
        {
            // Distinct over name, owner, contractor and unit together, so one material name can
            // yield several rows with different owners or units.
            var entries = await Database.QueryAsync<MaterialEntryHistoryModel>("select DISTINCT name, owner, Contractor, unit from MaterialEntryOfflineModel e ,MaterialHeaderOfflineModel h where h.SectionId = ? and h.id=e.MaterialHeaderId", section.Id);
            var comparer = CultureInfo.CurrentUICulture;
            // Prefix match on Name, case-insensitive under the current UI culture.
            return entries.Where(p => p.Name.StartsWith(name, true, comparer)).ToList();
        }
        public async Task<List<SectionOfflineModel>> GetLocalChangedSections()
        {
            // Headers with no entries survive the LEFT JOIN with NULL entry columns, so they
            // qualify only through their own editstate.
            var ids = await Database.QueryScalarsAsync<int>("select distinct h.SectionId from MaterialHeaderOfflineModel h left join MaterialEntryOfflineModel  e on h.id=e.MaterialHeaderId where e.editstate<>? or h.editstate<>? order by h.Date", EditState.Unchanged, EditState.Unchanged);
            var res = new List<SectionOfflineModel>();
            if (ids != null)
                foreach (var id in ids)
                    res.Add(await Database.FindWithChildrenAsync<SectionOfflineModel>(id));
            return res;
        }
        public async Task<List<MaterialHeaderOfflineModel>> GetChangedHeaders(Section section)
        {
            if (section==null)
                return (await Database.GetAllWithChildrenAsync<MaterialHeaderOfflineModel>()).Where(p => p.EditState != EditState.Unchanged).ToList();
            // The same in-memory filter, further restricted to the given section's id.
            return (await Database.GetAllWithChildrenAsync<MaterialHeaderOfflineModel>()).Where(p => p.SectionId==section.Id && p.EditState != EditState.Unchanged).ToList();

        }
        #region Units
        /// <summary>
        /// Maps the single unit column of the DISTINCT query.
        /// </summary>
        private class UnitQueryResult
        {
            public String Unit { get; set; }
        }
        #endregion



        #endregion

        #endregion

    }
}
