/*
 * Extends the generic async repository for offline work headers. It adds entry insert, update,
 * delete and fetch, deletion of a day by date and section, a unit history lookup, and queries for
 * locally changed entries and sections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;
using JalvaTro.Data;
using System;

namespace JalvaTro.Core.DataProvider
{
    public interface IWorkRepository : IRepositoryAsync<WorkHeaderOfflineModel>
    {
        Task<WorkHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true);
        Task<int> InsertEntryAsync(WorkEntryOfflineModel entity);
        Task<int> UpdateEntryAsync(WorkEntryOfflineModel entity);
        /// <summary>
        /// withAttachments is required, so each caller decides whether attachments are deleted with
        /// the entry.
        /// </summary>
        Task<int> DeleteEntryAsync(WorkEntryOfflineModel entity, bool withAttachments);
        /// <summary>
        /// Takes the WorkEntry list along with the date and section, and requires the attachment
        /// flag.
        /// </summary>
        Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments, List<WorkEntry> entries);
        Task<WorkEntryOfflineModel> GetEntryAsync(int id);
        Task<List<string>> GetUnitsHistoryAsync(Section section, string unit, bool allRecords);
        Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date);
        Task<List<SectionOfflineModel>> GetLocalChangedSections();

    }
}
