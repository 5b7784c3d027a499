/*
 * Reads and writes the daily labour data kept in the local SQLite store: one
 * LabourHeaderOfflineModel per section and date, owning LabourEntryOfflineModel rows linked by
 * LabourHeaderId. Header lookups come from the generic base repository, while entry writes,
 * deletes and history queries go straight to the shared Database connection. Change tracking rests
 * on the EditState column: the changed-ids, changed-sections and changed-headers queries each
 * return rows whose state is not Unchanged. Profession and name suggestions run a DISTINCT SQL
 * query over one section and then filter by prefix in memory.
 */
using GalroVan.Data.Classes;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    public class LabourRepository : RepositoryAsync<LabourHeaderOfflineModel>, ILabourRepository
    {
        #region Properties



        #endregion

        #region Constructor
        public LabourRepository(ISQLiteDBConnection database) : base(database)
        {
        }
        #endregion
        #region Methods

        #region Header
        public async Task<LabourHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true)
        {
            // The header is matched by exact DateTime equality, so a time-of-day part in date must
            // match too; the result is null when no header exists.
            var header = await Get(p => p.SectionId == sectionId && p.Date == date);
            // GetChildrenAsync from SQLite-Net Extensions fills relationship properties such as
            // LabourEntries; passing false skips that extra read when only header fields are
            // needed.
            if (withChildren && header != null)
                await Database.GetChildrenAsync(header);
            return header;
        }

        #endregion

        #region Entry

        public async Task<int> InsertEntryAsync(LabourEntryOfflineModel entity)
        {
            // InsertOrReplace overwrites a row with the same primary key instead of failing, so
            // re-inserting an existing entry acts as an update; the result is the affected row
            // count.
            return await Database.InsertOrReplaceAsync(entity);
        }
        public async Task<int> UpdateEntryAsync(LabourEntryOfflineModel entity)
        {
            return await Database.UpdateAsync(entity);
        }
        public async Task<int> DeleteEntryAsync(LabourEntryOfflineModel entity)
        {
            return await Database.DeleteAsync(entity);
        }
        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            // The header is loaded with children so its entries are known before they are deleted.
            var header = await GetHeaderAsync(section.Id, date);
            if (header != null)
            {
                if (header.LabourEntries!=null)
                    foreach (var e in header.LabourEntries)
                    {
                        // Entries are removed one by one by id before their header, so no entry
                        // row is left pointing at a deleted header.
                        await Database.DeleteAsync<LabourEntryOfflineModel>(e.Id);
                    }
                await Database.DeleteAsync<LabourHeaderOfflineModel>(header.Id);

            }
            else
                await Database.DeleteAsync<LabourHeaderOfflineModel>(SectionDateToId.ToInt(section.Id, date));

        }
        public async Task<LabourEntryOfflineModel> GetEntryAsync(int id)
        {
            return await Database.GetAsync<LabourEntryOfflineModel>(id);
        }
        public async Task<List<string>> GetProfessionHistory(Section section,string profession, bool allRecords)
        {
            // With allRecords the prefix is ignored and every distinct non-empty profession of the
            // section is returned.
            if (allRecords)
                return (await Database.QueryAsync<ProfessionQueryResult>("select DISTINCT profession from LabourEntryOfflineModel e ,LabourHeaderOfflineModel h where h.SectionId = ? and h.id=e.LabourHeaderId", section.Id))
                   .Where(p => !string.IsNullOrEmpty(p.Profession)).Select(x => x.Profession).ToList();
 
            var contractors = await Database.QueryAsync<ProfessionQueryResult>("select DISTINCT profession from LabourEntryOfflineModel e ,LabourHeaderOfflineModel h where h.SectionId = ? and h.id=e.LabourHeaderId", section.Id);
            try {
                var comparer = CultureInfo.CurrentUICulture;
                return contractors
                   .Where(p => !string.IsNullOrEmpty(p.Profession)).Select(x => x.Profession).Where(p => p.StartsWith(profession, true, comparer)).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date)
        {
            // No section and no date: every changed entry in all sections, ordered by header date.
            if (section == null && !date.HasValue)
                return await Database.QueryScalarsAsync<int>("select e.id from LabourEntryOfflineModel  e ,LabourHeaderOfflineModel h where h.id=e.LabourHeaderId and e.editstate<>? order by h.Date", EditState.Unchanged);
            // Section only: that section's changed entries ordered by header date; this branch
            // reads section.Id, so it expects a non-null section.
            if (!date.HasValue)
                return await Database.QueryScalarsAsync<int>("select e.id from LabourEntryOfflineModel e ,LabourHeaderOfflineModel h where h.id=e.LabourHeaderId and e.editstate<>? and h.SectionId = ? order by h.Date", EditState.Unchanged, section.Id);
            try
            {
                // Section and date: entries of that one header, unordered. A null section here
                // throws inside the try, so the method returns null rather than a list.
                return await Database.QueryScalarsAsync<int>("select e.id from LabourEntryOfflineModel e ,LabourHeaderOfflineModel h where h.id=e.LabourHeaderId and e.editstate<>? and h.SectionId = ? and h.Date=? ", EditState.Unchanged, section.Id, date);


            }
            catch (Exception)
            {

                return null;

            }
        }
        public async Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name)
        {
            var entries = await Database.QueryAsync<LabourEntryHistoryModel>("select DISTINCT name, profession, Contractor from LabourEntryOfflineModel e ,LabourHeaderOfflineModel h where h.SectionId = ? and h.id=e.LabourHeaderId", section.Id);
            var comparer = CultureInfo.CurrentUICulture;
            // Rows are distinct on name, profession and contractor together, so one name can
            // appear several times; the name filter is a case-insensitive prefix match.
            return entries.Where(p => p.Name.StartsWith(name, true, comparer)).ToList();
        }
        public async Task<List<SectionOfflineModel>> GetLocalChangedSections()
        {
            // The LEFT JOIN keeps headers without entries; for them e.editstate is NULL and that
            // comparison is not true, so only h.editstate can select them.
            var ids = await Database.QueryScalarsAsync<int>("select distinct h.SectionId from LabourHeaderOfflineModel h left join LabourEntryOfflineModel  e on h.id=e.LabourHeaderId where e.editstate<>? or h.editstate<>? order by h.Date", EditState.Unchanged, EditState.Unchanged);
            var res = new List<SectionOfflineModel>();
            if (ids != null)
                foreach (var id in ids)
                    res.Add(await Database.FindWithChildrenAsync<SectionOfflineModel>(id));
            return res;
        }
        public async Task<List<LabourHeaderOfflineModel>> GetChangedHeaders(Section section)
        {
            if (section==null)
                return (await Database.GetAllWithChildrenAsync<LabourHeaderOfflineModel>()).Where(p => p.EditState != EditState.Unchanged).ToList();
            return (await Database.GetAllWithChildrenAsync<LabourHeaderOfflineModel>()).Where(p => p.SectionId==section.Id && p.EditState != EditState.Unchanged).ToList();

        }
        public async Task UpdateHeaderId(LabourHeaderOfflineModel header, int oldId)
        {
            // The header is written under its new id first, then entries are repointed from oldId,
            // then the old row is removed, so entries always reference an existing header row
            // between steps.
            await Database.InsertOrReplaceAsync(header);
            await Database.ExecuteAsync("update LabourEntryOfflineModel set LabourHeaderId=? where LabourHeaderId=?", header.Id, oldId);
            await Database.DeleteAsync<LabourHeaderOfflineModel>(oldId);
        }

       #region 
        /// <summary>
        /// Row shape for the single-column DISTINCT profession query.
        /// </summary>
        private class ProfessionQueryResult
        {
            public String Profession { get; set; }
        }

        #endregion



        #endregion

        #endregion

    }

}
