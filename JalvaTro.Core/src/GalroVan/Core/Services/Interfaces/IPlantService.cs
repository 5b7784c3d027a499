using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Plant;
using JalvaTro.Data.Models.Sync;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Combined plant service that brings the server and offline storage together behind a
    /// RequiredDataSource switch, which defaults to NotRequired. UpdateEntryAsync defaults
    /// disableServerChangesToLocal to false. GetPlantEntryCrewsAsync defaults allRecords to false;
    /// going by its parameter doc, it then limits the results to records based on the previous and
    /// next month instead of taking everything from the server. IsLocalHeaderChanged reports
    /// whether the header for that day was edited offline. There are separate sync methods for the
    /// header and for the entries, and both of them return a list of RecordSyncResultInfo. When an
    /// optional callback is supplied, each receives progress messages through it. SyncLocalEntry
    /// warns before a server delete by default. GetLocalChangedHeaders and GetLocalChangedEntriesId
    /// accept null filters.
    /// </summary>
    public interface IPlantService : IMyDataService
    {
        /// <summary>
        /// Retrieves the header async.
        /// </summary>
        /// <returns>The header async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<PlantHeader> GetHeaderAsync(Section section, DateTime date,
                                         RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Deletes the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task DeleteEntryAsync(Section section, DateTime date, PlantEntry entry,
                              RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Creates the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<PlantEntry> CreateEntryAsync(Section section, DateTime date, PlantEntry entry,
                                          RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Updates the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<PlantEntry> UpdateEntryAsync(Section section, DateTime date, PlantEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false);

        /// <summary>
        /// Gets the entries history async.
        /// </summary>
        /// <returns>The entries history async.</returns>
        /// <param name="section">Section.</param>
        Task<List<PlantEntryHistoryModel>> GetEntriesHistoryAsync(Section section);

        /// <summary>
        /// Saves the header description async.
        /// </summary>
        /// <returns>The header description async.</returns>
        /// <param name="header">Header.</param>
        Task SaveHeaderDescriptionAsync(PlantHeader header);

        /// <summary>
        /// Gets the entry history cache async.
        /// </summary>
        /// <returns>The entry history cache async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="name">Name.</param>
        Task<List<PlantEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name);

        /// <param name="crews">Crew.</param>
        /// <param name="allRecords">Determines if all records should be retreived from server else retrieve records based on previous month and next month</param>
        Task<List<string>> GetPlantEntryCrewsAsync(Section section, string crews,bool allRecords = false);

        /// <summary>
        ///     Retrieves the lookups.
        /// </summary>
        /// <returns>The lookups.</returns>
        /// <param name="section">Section.</param>
        Task<PlantEntryLookupsModel> GetLookupsAsync(Section section);

        /// <summary>
        /// Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="entry">Entry.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="requiredServerData">Is remote data required.</param>
        Task<PlantEntry> GetEntryAsync(PlantEntry entry, Section section, DateTime date,
                                          RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Deletes the local day data async.
        /// </summary>
        /// <returns>The local day data async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task DeleteLocalDayDataAsync(Section section, DateTime date);


        /// <summary>
        /// Whether the header is changed offline
        /// </summary>
        /// <returns>The local header changed async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<bool> IsLocalHeaderChanged(Section section, DateTime date);

        /// <summary>
        /// Gets the local changed sections async.
        /// </summary>
        /// <returns>The local changed sections async.</returns>
        Task<List<Section>> GetLocalChangedSections();

        /// <summary>
        /// Synchronizations the local header if connected.
        /// </summary>
        /// <returns>The local header if connected.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date</param>
        /// <param name="callBackMessageAction">Call back message action.</param>
        Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        /// <summary>
        /// Synchronizations the local entry.
        /// </summary>
        /// <returns>The local entry.</returns>
        /// <param name="entryId">Entry identifier.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="deleteFromServerWarning">If set to <c>true</c> delete from server warning.</param>
        Task<PlantEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true);

        /// <summary>
        /// Synchronizations the local entries if connected.
        /// </summary>
        /// <returns>The local entries if connected.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entryId">Entry identifier.</param>
        /// <param name="callBackMessageAction">Call back message action.</param>
        Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, int? entryId = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        /// <summary>
        /// Gets the local changed entries identifier.
        /// </summary>
        /// <returns>The local changed entries identifier.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null);

        /// <summary>
        /// Gets the local changed headers.
        /// </summary>
        /// <returns>The local changed headers.</returns>
        /// <param name="section">Section.</param>
        Task<List<PlantHeader>> GetLocalChangedHeaders(Section section = null);
    }
}
