using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Plant;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Server-side calls for plant entries, one for each section and date. PostCreateEntryAsync
    /// returns an int, which is the value that create yields, while the update, delete and
    /// header-description calls return nothing. GetPlantEntryCrewsAsync defaults allRecords to
    /// false, so unless a caller asks for every record the results are limited by criteria.
    /// GetEntryAsync takes an existing entry together with its section and date, rather than taking
    /// only an id.
    /// </summary>
    public interface IPlantApiService : IMyApiService
    {
        /// <summary>
        /// Posts the header description async.
        /// </summary>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="description">Description.</param>
        Task PostHeaderDescriptionAsync(Section section, DateTime date, string description);

        /// <summary>
        /// Puts the update entry async.
        /// </summary>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        Task PutUpdateEntryAsync(Section section, DateTime date, PlantEntry entry);

        /// <summary>
        /// Gets the plant entry crews async.
        /// </summary>
        /// <returns>The plant entry crews async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="crew">Crew.</param>
        /// <param name="allRecords">Determine retreive all records or with criteria</param>
        Task<List<string>> GetPlantEntryCrewsAsync(Section section, string crew,bool allRecords = false);

        /// <summary>
        ///     Retrieves the lookups.
        /// </summary>
        /// <returns>The lookups.</returns>
        /// <param name="section">Section.</param>
        Task<PlantEntryLookupsModel> GetLookupsAsync(Section section);

        /// <summary>
        /// Retrieves the entry history cache.
        /// </summary>
        /// <returns>The entry history cache.</returns>
        /// <param name="section">Section.</param>
        /// <param name="name">Name.</param>
        Task<List<PlantEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name);

        /// <summary>
        ///     Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="entry">Entry.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<PlantEntry> GetEntryAsync(PlantEntry entry, Section section, DateTime date);
        Task DeleteEntryAsync(Section section, DateTime date, PlantEntry entry);  
        Task<List<PlantEntryHistoryModel>> GetEntryHistoryAsync(Section section);
        Task<PlantHeader> GetPlantsAsync(Section section, DateTime date);
        Task<int> PostCreateEntryAsync(Section section, DateTime date, PlantEntry entry);          
    }
}
