using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Work;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Server-side calls for work entries. PostCreateEntryAsync returns an int.
    /// GetWorkEntryUnitsAsync needs allRecords to be passed explicitly, because it has no default.
    /// </summary>
    public interface IWorkApiService : IMyApiService
    {
        Task DeleteEntryAsync(Section section, DateTime date, WorkEntry entry);

        /// <summary>
        ///     Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="entry">Entry.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<WorkEntry> GetEntryAsync(WorkEntry entry, Section section, DateTime date);

        /// <summary>
        /// Gets the work entry units async.
        /// </summary>
        /// <returns>The work entry units async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="unit">Unit.</param>
        /// <param name="allRecords">Determine retreive all records or with criteria</param>
        Task<List<string>> GetWorkEntryUnitsAsync(Section section, string unit,bool allRecords);

        /// <summary>
        ///     Retrieves the lookups.
        /// </summary>
        /// <returns>The lookups.</returns>
        /// <param name="section">Section.</param>
        Task<WorkEntryLookupsModel> GetLookupsAsync(Section section);

        /// <summary>
        ///     Retrieves the works async.
        /// </summary>
        /// <returns>The works async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<WorkHeader> GetWorksAsync(Section section, DateTime date);

        /// <summary>
        ///     Posts the create entry async.
        /// </summary>
        /// <returns>The create entry async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        Task<int> PostCreateEntryAsync(Section section, DateTime date, WorkEntry entry);

        /// <summary>
        ///     Posts the header description async.
        /// </summary>
        /// <returns>The header description async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="description">Description.</param>
        Task PostHeaderDescriptionAsync(Section section, DateTime date, string description);

        /// <summary>
        ///     Puts the update entry async.
        /// </summary>
        /// <returns>The update entry async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        Task PutUpdateEntryAsync(Section section, DateTime date, WorkEntry entry);
    }
}
