/*
 * Keeps the per-section, per-day header of other entries in the local SQLite store and reads,
 * writes and deletes its entries together with their drawing marks and attachments. GetHeaderAsync
 * finds a header by section and date and can fill each entry's marks and attachments with separate
 * queries. DeleteDayDataAsync builds on it, removing the day's entries before the header itself.
 * Writing an entry replaces its stored marks by deleting every mark row with the entry's id and
 * inserting the current list. The change queries select entries whose edit state is not Unchanged,
 * narrowed by section and date when these are given.
 */
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Data;
using JalvaTro.Data.DbModels;
using Serilog;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Core.DataProvider
{
    public class OtherRepository : RepositoryAsync<OtherHeaderOfflineModel>, IRepositoryAsync<OtherHeaderOfflineModel>, IOtherRepository
    {
        public OtherRepository(ISQLiteDBConnection database) : base(database)
        {
        }

        /// <summary>
        /// Matches on SectionId and Date by exact equality and returns null when no header matches.
        /// Children load only when withChildren is true and a header was found.
        /// </summary>
        public async Task<OtherHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true)
        {
            var header = await Get(p => p.SectionId == sectionId && p.Date == date);
            if (withChildren)
            {
                if (header != null)
                {
                    // GetChildrenAsync fills the header's relationships, OtherEntries among them.
                    // Marks and attachments are then queried separately for each entry, so a
                    // header with n entries costs 2n further queries.
                    await Database.GetChildrenAsync(header);
                    if (header.OtherEntries != null)
                    {
                        foreach (var entry in header.OtherEntries)
                        {
                            entry.Marks = await Database.GetAllWithChildrenAsync<DrawingMarkOfflineModel>(p => p.EntryId == entry.Id);

                            entry.Attachments = await Database.GetAllWithChildrenAsync<EntryAttachmentOfflineModel>(p => p.EntryId == entry.Id);
                        }
                    }
                }
            }
            return header;
        }

        /// <summary>
        /// The entry row is inserted or replaced. When Marks is non-null, the stored marks are
        /// deleted first so that the list replaces them rather than adding to them. An empty list
        /// therefore removes all marks, while a null list leaves the stored marks untouched. The
        /// result is the count reported by InsertOrReplaceAsync.
        /// </summary>
        public async Task<int> InsertEntryAsync(OtherEntryOfflineModel entity)
        {
            try
            {
                int res = await Database.InsertOrReplaceAsync(entity);
                if (entity.Marks != null)
                {
                    await DeleteMarks(entity);
                    await Database.InsertAllAsync(entity.Marks);
                }
                return res;
            }
            catch (Exception e)
            {
                // On any failure the attachment table is created and the entry and its marks are
                // written again; a second failure propagates to the caller.
                await Task.Delay(1000);
                await Database.CreateTableAsync<EntryAttachmentOfflineModel>();
                await Task.Delay(1000);
                int retryRes = await Database.InsertOrReplaceAsync(entity);
                if (entity.Marks != null)
                {
                    await DeleteMarks(entity);
                    await Database.InsertAllAsync(entity.Marks);
                }
                return retryRes;
            }
        }

        public async Task<int> UpdateEntryAsync(OtherEntryOfflineModel entity)
        {
            return await Database.UpdateAsync(entity);
        }

        /// <summary>
        /// Attachment rows are removed only when withAttachments is true. A failure on one
        /// attachment is reported to Crashes and the loop goes on with the next. Marks are removed
        /// in every case, and the result is the count from deleting the entry row.
        /// </summary>
        public async Task<int> DeleteEntryAsync(OtherEntryOfflineModel entity, bool withAttachments)
        {
            var attachments = await Database.GetAllWithChildrenAsync<EntryAttachmentOfflineModel>(p => p.EntryId == entity.Id);
            if (withAttachments)
            {
                if (attachments != null)
                {
                    foreach (var entryAttachment in attachments)
                    {
                        try
                        {
                            await Database.DeleteAsync<EntryAttachmentOfflineModel>(entryAttachment.Id);
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                }
            }

            // The mark list is used only for the null test. DeleteMarks removes the marks with a
            // single statement keyed on the entry id.
            var marks = await Database.GetAllWithChildrenAsync<DrawingMarkOfflineModel>(p => p.EntryId == entity.Id);
            if (marks != null)
            {
                await DeleteMarks(entity);

            }
            return await Database.DeleteAsync(entity);
        }

        /// <summary>
        /// One SQL delete removes every mark carrying the entry's id. A failure is reported to
        /// Crashes and swallowed, so callers carry on as if the marks were gone.
        /// </summary>
        private async Task DeleteMarks(OtherEntryOfflineModel entity)
        {
            try
            {
                await Database.ExecuteAsync("delete from DrawingMarkOfflineModel where EntryId = ? ", entity.Id);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }





        /// <summary>
        /// For each stored entry: when withAttachments is true or entries is null, the entry is
        /// deleted with or without attachments as withAttachments says. When entries holds an item
        /// with the same id, only the stored attachments missing from that item are deleted, and
        /// the entry is then deleted keeping the rest. Any other entry is deleted with its
        /// attachments. The header row is deleted last.
        /// </summary>
        public async Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments, List<OtherEntry> entries)
        {
            var header = await GetHeaderAsync(section.Id, date);
            if (header != null)
            {
                if (header.OtherEntries != null)
                {
                    foreach (var entry in header.OtherEntries)
                    {
                        if (withAttachments || entries == null)
                        {
                            await DeleteEntryAsync(entry, withAttachments);
                        }
                        else if (entries.Exists(e => e.Id == entry.Id))
                        {
                            var inputEntryAttachments = entries.FirstOrDefault(e => e.Id == entry.Id)
                                .Attachments;
                            if (entry.Attachments != null)
                            {
                                // Example: stored attachments 1, 2 and 3 against an input entry
                                // listing only 2 gives 1 and 3 here, so attachment 2 stays in the
                                // table.
                                var deletedattachments = entry.Attachments.Where(p => inputEntryAttachments.Any(p2 => p2.Id == p.Id) == false);
                                if (deletedattachments != null)
                                {
                                    foreach (var entryAttachment in deletedattachments)
                                    {
                                        await Database.DeleteAsync<EntryAttachmentOfflineModel>(entryAttachment.Id);
                                    }
                                }
                            }
                            await DeleteEntryAsync(entry, false);
                        }
                        else
                        {
                            await DeleteEntryAsync(entry, true);
                        }
                    }
                }
                await Database.DeleteAsync<OtherHeaderOfflineModel>(header.Id);
            }
            else
            {
                // With no header found, a delete is still issued for the id that
                // SectionDateToId.ToInt gives for this section and date.
                await Database.DeleteAsync<OtherHeaderOfflineModel>(SectionDateToId.ToInt(section.Id, date));
            }
        }

        /// <summary>
        /// Reads the entry by primary key, then attaches its attachments and marks. Marks are
        /// loaded as the whole table and filtered in memory on EntryId, rather than by a query as
        /// in GetHeaderAsync.
        /// </summary>
        public async Task<OtherEntryOfflineModel> GetEntryAsync(int id)
        {
            OtherEntryOfflineModel res = null;
            res = await Database.GetAsync<OtherEntryOfflineModel>(id);
            if (res != null)
            {
                res.Attachments = await Database.GetAllWithChildrenAsync<EntryAttachmentOfflineModel>(p => p.EntryId == res.Id);
                var marks = await Database.Table<DrawingMarkOfflineModel>().ToListAsync();
                res.Marks = marks.Where(p => p.EntryId == res.Id).ToList();
            }
            return res;
        }

        /// <summary>
        /// There are three cases. With neither argument, all changed entries across sections are
        /// returned, ordered by header date. With no date, the result is limited to the section.
        /// With both, the result is limited to that section and exact date. A null section with a
        /// date reaches the third query, where reading section.Id throws inside the try, so null is
        /// returned.
        /// </summary>
        public async Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date)
        {
            if (section == null && date == null)
            {
                return await Database.QueryScalarsAsync<int>(
                    "select e.id from OtherEntryOfflineModel  e ,OtherHeaderOfflineModel h where h.id=e.OtherHeaderId and editstate<>? order by h.Date",
                    EditState.Unchanged);
            }
            if (date == null)
            {
                return await Database.QueryScalarsAsync<int>(
                    "select e.id from OtherEntryOfflineModel e ,OtherHeaderOfflineModel h where h.id=e.OtherHeaderId and e.editstate<>? and h.SectionId = ? order by h.Date",
                    EditState.Unchanged, section.Id);
            }
            try
            {
                return await Database.QueryScalarsAsync<int>(
                    "select e.id from OtherEntryOfflineModel e ,OtherHeaderOfflineModel h where h.id=e.OtherHeaderId and e.editstate<>? and h.SectionId = ? and h.Date=? ",
                    EditState.Unchanged, section.Id, date);
            }
            catch (Exception e)
            {
            }
            return null;
        }
        /// <summary>
        /// Lists distinct sections having at least one changed entry. The inner join and the filter
        /// consider entries only, so a changed header without changed entries is not listed.
        /// </summary>
        public async Task<List<SectionOfflineModel>> GetLocalChangedSections()
        {
            List<int> sectionIds = await Database.QueryScalarsAsync<int>(
                "select distinct h.SectionId from OtherEntryOfflineModel  e ,OtherHeaderOfflineModel h where h.id=e.OtherHeaderId and editstate<>? order by h.Date",
                EditState.Unchanged);

            List<SectionOfflineModel> res = new List<SectionOfflineModel>();
            if (sectionIds != null)
            {
                foreach (var sectionId in sectionIds)
                {
                    // The section is read with its fields and settings; a listed section row that is
                    // not stored locally gives null, failing the whole call when it is mapped.
                    res.Add(await Database.FindWithChildrenAsync<SectionOfflineModel>(sectionId));
                }
            }

            return res;
        }
    }
}
