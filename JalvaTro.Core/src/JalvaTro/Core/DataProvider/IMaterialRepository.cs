/*
 * Extends the generic async repository for offline material headers. It adds entry insert, update,
 * delete and fetch, deletion of a day by date and section, unit and entry history lookups, and
 * queries for locally changed entries, headers and sections.
 */
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;
using System;
using JalvaTro.Data.Models.Day;

namespace JalvaTro.Core.DataProvider
{
    public interface IMaterialRepository : IRepositoryAsync<MaterialHeaderOfflineModel>
    {
        /// <summary>
        /// withChildren defaults to true unless the caller passes false.
        /// </summary>
        Task<MaterialHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true);
        Task<int> InsertEntryAsync(MaterialEntryOfflineModel entity);
        Task<int> UpdateEntryAsync(MaterialEntryOfflineModel entity);
        Task<int> DeleteEntryAsync(MaterialEntryOfflineModel entity);
        Task DeleteDayDataAsync(DateTime date, Section section);
        Task<MaterialEntryOfflineModel> GetEntryAsync(int id);
        /// <summary>
        /// allRecords has no default here, so every caller must choose it.
        /// </summary>
        Task<List<string>> GetUnitsHistory(Section section, string unit, bool allRecords);
        Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date);
        Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);
        Task<List<SectionOfflineModel>> GetLocalChangedSections();
        Task<List<MaterialHeaderOfflineModel>> GetChangedHeaders(Section section);
    }
}
