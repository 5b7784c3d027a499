/*
 * Extends the generic async repository for offline plant headers. It adds entry insert, update,
 * delete and fetch, deletion of a day by date and section, crew and entry history lookups, and
 * queries for locally changed entries, headers and sections.
 */
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;
using System;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Plant;

namespace JalvaTro.Core.DataProvider
{
    public interface IPlantRepository : IRepositoryAsync<PlantHeaderOfflineModel>
    {
        /// <summary>
        /// withChildren defaults to true unless the caller passes false.
        /// </summary>
        Task<PlantHeaderOfflineModel> GetHeaderAsync(int sectionId, DateTime date, bool withChildren = true);
        Task<int> InsertEntryAsync(PlantEntryOfflineModel entity);
        Task<int> UpdateEntryAsync(PlantEntryOfflineModel entity);
        Task<int> DeleteEntryAsync(PlantEntryOfflineModel entity);
        Task DeleteDayDataAsync(DateTime date, Section section);
        Task<PlantEntryOfflineModel> GetEntryAsync(int id);
        /// <summary>
        /// allRecords must be passed by every caller.
        /// </summary>
        Task<List<string>> GetCrewsHistoryAsync(Section section, string crew, bool allRecords);
        Task<List<int>> GetChangedEntriesIds(Section section, DateTime? date);
        Task<List<PlantEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name);
        Task<List<SectionOfflineModel>> GetLocalChangedSections();
        Task<List<PlantHeaderOfflineModel>> GetChangedHeaders(Section section);
    }
}
