/*
 * Stores offline work data in SQLite. A header per section and date owns work entries, and each
 * entry owns drawing marks and attachments linked by EntryId. Reads load these children
 * explicitly, writes replace an entry's marks as a whole set, and deletes remove children before
 * the parent row. Further queries find entries whose edit state is not Unchanged and the sections
 * that hold them. Errors from mark deletion and from single attachment deletion are reported to
 * App Center Crashes rather than thrown.
 */
using JalvaTro.Data;
using GalroVan.Data.Models;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    public class WorkRepository : RepositoryAsync<WorkHeaderOfflineModel>, IWorkRepository
    {
        public WorkRepository(ISQLiteDBConnection database) : base(database) { }
        /// <summary>
        /// Matches both section id and the exact date value. With children, it loads the header's
        /// relations and then, for each entry, its marks and attachments by EntryId, using two
        /// queries per entry.
        /// </summary>
        public async Task<WorkHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true)
        {
            var res = await this.Get(p => p.SectionId == sectionId && p.Date == date);
            if (withChildren && res != null)
            {
                await Database.GetChildrenAsync(res);
                if (res.WorkEntries != null)
                {
                    foreach (var entry in res.WorkEntries)
                    {
                        entry.Marks = await Database.GetAllWithChildrenAsync<DrawingMarkOfflineModel>(p => p.EntryId == entry.Id);
                        entry.Attachments = await Database.GetAllWithChildrenAsync<EntryAttachmentOfflineModel>(p => p.EntryId == entry.Id);
                    }
                }
            }
            return res;
        }

        public async Task<int> InsertEntryAsync(WorkEntryOfflineModel entity)
        {
            try
            {
                var res = await Database.InsertOrReplaceAsync(entity);
                // A non-null Marks list replaces the stored marks: old rows are deleted first. An
                // empty list clears them, while a null list leaves the stored marks untouched.
                if (entity.Marks != null)
                {
                    await DeleteMarks(entity);
                    await Database.InsertAllAsync(entity.Marks);
                }
                return res;
            }
            catch (Exception)
            {
                // On any failure the attachment table is created and the entry and its marks are
                // saved again. If this second save fails, the exception reaches the
                // caller.
                await Task.Delay(1000);
                await Database.CreateTableAsync<EntryAttachmentOfflineModel>();
                await Task.Delay(1000);
                var retryRes = await Database.InsertOrReplaceAsync(entity);
                if (entity.Marks != null)
                {
                    await DeleteMarks(entity);
                    await Database.InsertAllAsync(entity.Marks);
                }
                return retryRes;

            }

        }

        public async Task<int> UpdateEntryAsync(WorkEntryOfflineModel entity)
        {
            // Updates only the entry row by its primary key; marks and attachments are not
            // touched.
            return await Database.UpdateAsync(entity);
        }

        /// <summary>
        /// Marks are removed together with the entry. Stored attachments are deleted only when
        /// withAttachments is true; otherwise their rows remain with the old EntryId.
        /// </summary>
        public async Task<int> DeleteEntryAsync(WorkEntryOfflineModel entity, bool withAttachments)
        {
            var attachments = await Database.GetAllWithChildrenAsync<EntryAttachmentOfflineModel>(p => p.EntryId == entity.Id);
            if (withAttachments && attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    try
                    {
                        // A failing attachment delete is reported, and the loop continues with the
                        // next one.
                        await Database.DeleteAsync<EntryAttachmentOfflineModel>(attachment.Id);
                    }
                    catch (Exception e)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    }
                }
            }
            var marks = await Database.GetAllWithChildrenAsync<DrawingMarkOfflineModel>(p => p.EntryId == entity.Id);
            if (marks != null)
            {
                await DeleteMarks(entity);
            }
            return await Database.DeleteAsync(entity);
        }

        /// <summary>
        /// Removes all mark rows of the entry in one SQL statement. Any error is reported and
        /// swallowed, so callers carry on.
        /// </summary>
        private async Task DeleteMarks(WorkEntryOfflineModel entity)
        {
            try
            {
                await this.Database
                .ExecuteAsync("delete from DrawingMarkOfflineModel where EntryId = ? ", new object[] { entity.Id });
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Removes the stored entries of the section's header for one date, then the header itself.
        /// The header is loaded with children so that its entries are known.
        /// </summary>
        public async Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments, List<WorkEntry> entries)
        {
            var header = await GetHeaderAsync(section.Id, date);
            if (header != null)
            {
                if (header.WorkEntries != null)
                {
                    foreach (var entry in header.WorkEntries)
                    {
                        // With withAttachments true, or with no entries list, each entry's
                        // attachments are removed exactly when withAttachments is true.
                        if (withAttachments || entries == null)
                        {
                            await DeleteEntryAsync(entry, withAttachments);
                        }
                        else
                        {
                            // An entry still named in entries keeps the attachments that list
                            // names and loses the rest. For example, stored attachments 10 and 11
                            // against listed attachment 10 delete only 11.
                            if (entries.Exists(e => e.Id == entry.Id))
                            {
                                var inputEntryAttachments = entries.FirstOrDefault(e => e.Id == entry.Id).Attachments;
                                if (entry.Attachments != null)
                                {
                                    foreach (var attachment in entry.Attachments.Where(p => !inputEntryAttachments.Any(p2 => p2.Id == p.Id)))
                                    {
                                        await Database.DeleteAsync<EntryAttachmentOfflineModel>(attachment.Id);
                                    }
                                }
                                await DeleteEntryAsync(entry, false);
                            }
                            else
                            {
                                // An entry absent from entries is deleted with all of its
                                // attachments.
                                await DeleteEntryAsync(entry, true);
                            }

                        }

                    }
                }
                await Database.DeleteAsync<WorkHeaderOfflineModel>(header.Id);
            }
            else
            {
                // Without a loaded header, the delete still runs on the key that
                // SectionDateToId.ToInt derives from the section id and date.
                await Database.DeleteAsync<WorkHeaderOfflineModel>(SectionDateToId.ToInt(section.Id, date));
            }

        }

        /// <summary>
        /// Reads the entry by primary key. It then fills Attachments and Marks by reading whole
        /// tables and filtering by EntryId in memory.
        /// </summary>
        public async Task<WorkEntryOfflineModel> GetEntryAsync(int id)
        {
            WorkEntryOfflineModel res = null;
            res = await Database.GetAsync<WorkEntryOfflineModel>(id);
            if (res != null)
            {
                res.Attachments = (await Database.Table<EntryAttachmentOfflineModel>().ToListAsync()).Where(p => p.EntryId == res.Id).ToList(); ;
                res.Marks = (await Database.Table<DrawingMarkOfflineModel>().ToListAsync()).Where(p => p.EntryId == res.Id).ToList();
            }
            return res;
        }


        /// <summary>
        /// Returns the distinct non-empty units from entries under the section's headers. With
        /// allRecords true, all of them are returned. Otherwise only units starting with unit are
        /// kept, case-insensitive in the current UI culture, so "m" matches both "m2" and "M3".
        /// </summary>
        public async Task<List<string>> GetUnitsHistoryAsync(Section section, string unit, bool allRecords)
        {

            if (allRecords)
            {
                return (await Database.QueryAsync<UnitQueryResult>("select DISTINCT unit from WorkEntryOfflineModel e ,WorkHeaderOfflineModel h where h.SectionId = ? and h.id=e.WorkHeaderId", new object[] { section.Id })).Where(p => !string.IsNullOrEmpty(p.Unit)).Select(x=>x.Unit).ToList();
            }
            var msg = await Database.QueryAsync<UnitQueryResult>("select DISTINCT unit from WorkEntryOfflineModel e ,WorkHeaderOfflineModel h where h.SectionId = ? and h.id=e.WorkHeaderId", new object[] { section.Id });
            try
            {

                var cul = System.Globalization.CultureInfo.CurrentUICulture;

                return msg.Where(p => !string.IsNullOrEmpty(p.Unit)).Select(x => x.Unit).Where(p => p.StartsWith(unit, true, cul)).ToList();
            }
            catch (Exception e)
            {
                // A filtering failure, such as a null prefix, reaches the caller.
                throw e;
            }
        }
        private sealed class UnitQueryResult
        {
            public string Unit { get; set; }
        }


        /// <summary>
        /// Returns the ids of entries whose edit state is not Unchanged. With neither section nor
        /// date, it searches all headers ordered by date. With only a section, it searches within
        /// that section ordered by date. With both, it searches that section's header for the date.
        /// </summary>
        public async Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date)
        {
            if (section == null && date == null)
            {
                return await Database.QueryScalarsAsync<int>("select e.id from WorkEntryOfflineModel  e ,WorkHeaderOfflineModel h where h.id=e.WorkHeaderId and editstate<>? order by h.Date", new object[] { GalroVan.Data.Classes.EditState.Unchanged });
            }
            if (date == null)
            {
                return await Database.QueryScalarsAsync<int>("select e.id from WorkEntryOfflineModel e ,WorkHeaderOfflineModel h where h.id=e.WorkHeaderId and e.editstate<>? and h.SectionId = ? order by h.Date", new object[] { GalroVan.Data.Classes.EditState.Unchanged, section.Id });

            }
            // Any exception here, including a null section with a date set, is swallowed and null
            // is returned.
            try
            {

                return await Database.QueryScalarsAsync<int>("select e.id from WorkEntryOfflineModel e ,WorkHeaderOfflineModel h where h.id=e.WorkHeaderId and e.editstate<>? and h.SectionId = ? and h.Date=? ", new object[] { GalroVan.Data.Classes.EditState.Unchanged, section.Id, date });
            }
            catch (Exception)
            {

            }
            return null;

        }
        /// <summary>
        /// Collects the distinct ids of sections holding changed entries, then loads each section
        /// with its children, one lookup per id.
        /// </summary>
        public async Task<List<SectionOfflineModel>> GetLocalChangedSections()
        {
            var ids = await Database.QueryScalarsAsync<int>("select distinct h.SectionId from WorkEntryOfflineModel  e ,WorkHeaderOfflineModel h where h.id=e.WorkHeaderId and editstate<>? order by h.Date", new object[] { GalroVan.Data.Classes.EditState.Unchanged });

            List<SectionOfflineModel> res = new List<SectionOfflineModel>();
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    res.Add(await Database.FindWithChildrenAsync<SectionOfflineModel>(id));
                }

            }

            return res;
        }

    }
}
