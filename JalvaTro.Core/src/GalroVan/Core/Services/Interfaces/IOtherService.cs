using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;
using JalvaTro.Data.Models.Sync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IOtherService : IMyDataService
    {
        /// <summary>
        ///     Retrieves the other header.
        /// </summary>
        /// <returns>The other header.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<OtherHeader> GetOtherHeaderAsync(Section section, DateTime date, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        ///     Deletes the entry.
        /// </summary>
        /// <returns>The entry.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task DeleteEntryAsync(Section section, DateTime date, OtherEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        ///     Creates the entry.
        /// </summary>
        /// <returns>The entry.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<OtherEntry> CreateEntryAsync(Section section, DateTime date, OtherEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool requireClientTimeForOffline = false);

        /// <summary>
        ///     Updates the entry.
        /// </summary>
        /// <returns>The entry.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<OtherEntry> UpdateEntryAsync(Section section, DateTime date, OtherEntry entry, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst, bool disableServerChangesToLocal = false);

        /// <summary>
        ///     Retrieves the lookups.
        /// </summary>
        /// <returns>The lookups.</returns>
        /// <param name="section">Section.</param>
        Task<OtherEntryLookupsModel> GetLookupsAsync(Section section);

        /// <summary>
        ///     Synchronizations the local entry.
        /// </summary>
        /// <returns>The local entry.</returns>
        /// <param name="entryId">Entry identifier.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="deleteFromServerWarning">If set to <c>true</c> delete from server warning.</param>
        Task<OtherEntry> SyncLocalEntry(int entryId, Section section, DateTime date, bool deleteFromServerWarning = true);

        /// <summary>
        ///     Synchronizations the local entries if connected.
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
        ///     Gets the entry async.
        /// </summary>
        /// <returns>The entry async.</returns>
        /// <param name="entry">Entry.</param>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<OtherEntry> GetEntryAsync(OtherEntry entry, Section section, DateTime date,
                                       RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        ///     Deletes the local day data async.
        /// </summary>
        /// <returns>The local day data async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="date">Date.</param>
        Task DeleteLocalDayDataAsync(Section section, DateTime date);

        /// <summary>
        /// Gets the other entry specifications async.
        /// </summary>
        /// <returns>The other entry specifications async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="specification">Specification.</param>
        Task<List<string>> GetOtherEntrySpecificationsAsync(Section section, string specification);

        /// <summary>
        /// Gets Other entry activity and level for reference 
        /// </summary>
        /// <returns>The other entry reference async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="entry"> Reference entry from selected section</param>
        Task<List<OtherEntry>> GetOtherEntryReferencesList(Section section, OtherEntry entry);
        /// <summary>
        ///     Uploads the other entry report async.
        /// </summary>
        /// <returns>The other entry report async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="stream">Stream.</param>
        Task UploadOtherEntryReportAsync(Section section, OtherEntry entry, string fileName,
                                         CancellationToken cancellationToken, Stream stream);

        /// <summary>
        ///     Uploads the other entry authorized report async.
        /// </summary>
        /// <returns>The other entry authorized report async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="stream">Stream.</param>
        Task UploadOtherEntryAuthorizedReportAsync(Section section, OtherEntry entry, string fileName,
                                                   CancellationToken cancellationToken, Stream stream);

        /// <summary>
        ///     Downloads the other entry report async.
        /// </summary>
        /// <returns>The other entry report async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="forSigning"></param>
        Task<Stream> DownloadOtherEntryReportAsync(Section section, OtherEntry entry,
                                                   CancellationToken cancellationToken, bool forSigning = false);

        /// <summary>
        ///     Gets the other entry notifications list async.
        /// </summary>
        /// <returns>The other entry notifications list async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="entry">Entry.</param>
        Task<List<OtherEntryNotificationModel>> GetOtherEntryNotificationsListAsync(Section section, OtherEntry entry);

        /// <summary>
        ///     Sends the other entry notification async.
        /// </summary>
        /// <returns>The other entry notification async.</returns>
        /// <param name="section">Section.</param>
        /// <param name="entry">Entry.</param>
        /// <param name="authorizedPersonIds">Authorized person identifiers.</param>
        Task SendOtherEntryNotificationAsync(Section section, OtherEntry entry, int[] authorizedPersonIds);  

        /// <summary>
        /// Gets the local changed sections async.
        /// </summary>
        /// <returns>The local changed sections async.</returns>
        Task<List<Section>> GetLocalChangedSections();
    }
}
