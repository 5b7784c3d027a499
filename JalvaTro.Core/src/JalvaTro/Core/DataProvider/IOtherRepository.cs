/*
 * Extends the generic async repository for offline "other" headers with entry insert, update,
 * delete and fetch, deletion of a day by date and section, and queries for locally changed entries
 * and sections.
 */
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;
using System;

namespace JalvaTro.Core.DataProvider
{
    public interface IOtherRepository : IRepositoryAsync<OtherHeaderOfflineModel>
    {
        Task<OtherHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true);
        Task<int> InsertEntryAsync(OtherEntryOfflineModel entity);
        Task<int> UpdateEntryAsync(OtherEntryOfflineModel entity);
        /// <summary>
        /// withAttachments is required, so each caller decides whether attachments are deleted with
        /// the entry.
        /// </summary>
        Task<int> DeleteEntryAsync(OtherEntryOfflineModel entity, bool withAttachments);
        /// <summary>
        /// Takes the OtherEntry list along with the date and section; the attachment flag is
        /// required here as well.
        /// </summary>
        Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments, List<OtherEntry> entries);
        Task<OtherEntryOfflineModel> GetEntryAsync(int id);
        Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date);
        Task<List<SectionOfflineModel>> GetLocalChangedSections();
    }
}
