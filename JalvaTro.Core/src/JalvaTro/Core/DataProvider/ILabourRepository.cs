/*
 * Extends the generic async repository for offline labour headers. It adds entry-level insert,
 * update, delete and fetch, deletion of a whole day by date and section, profession and entry
 * history lookups, and queries for locally changed entries, headers and sections.
 */
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;
using System;
using JalvaTro.Data.Models.Day.Labour;

namespace JalvaTro.Core.DataProvider
{
    public interface ILabourRepository : IRepositoryAsync<LabourHeaderOfflineModel>
    {
        /// <summary>
        /// withChildren defaults to true, so callers get child records unless they pass false.
        /// </summary>
        Task<LabourHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true);
        Task<int> InsertEntryAsync(LabourEntryOfflineModel entity);
        Task<int> UpdateEntryAsync(LabourEntryOfflineModel entity);
        Task<int> DeleteEntryAsync(LabourEntryOfflineModel entity);
        Task DeleteDayDataAsync(DateTime date, Section section);
        Task<LabourEntryOfflineModel> GetEntryAsync(int id);
        Task<List<string>> GetProfessionHistory(Section section, string profession, bool allRecords);
        Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date);
        Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);
        Task<List<SectionOfflineModel>> GetLocalChangedSections();
        Task<List<LabourHeaderOfflineModel>> GetChangedHeaders(Section section);
        /// <summary>
        /// Takes the header together with its previous id, so the stored header can be matched
        /// under its old key.
        /// </summary>
        Task UpdateHeaderId(LabourHeaderOfflineModel header, int oldId);
    }
}
