/*
 * Declares server calls for Other entries of a Section, extending IMyApiService. It reads the
 * OtherHeader for a date; creates, updates, reads and deletes OtherEntry items; lists references
 * and notifications; and fetches lookups and specification strings. Report downloads return a byte
 * array, while uploads take a Stream and a file name, and both take a CancellationToken.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IOtherApiService : IMyApiService
    {
        Task DeleteEntryAsync(Section section, DateTime date, OtherEntry entry);

        Task<OtherHeader> GetOthersAsync(Section section, DateTime date);

        Task<int> PostCreateEntryAsync(Section section, DateTime date, OtherEntry entry);

        Task PutUpdateEntryAsync(Section section, DateTime date, OtherEntry entry);

        Task<List<OtherEntry>> GetOtherEntryReferencesList(Section section, OtherEntry entry);

        /// <summary>
        /// forSigning defaults to false; the report comes back as a byte array.
        /// </summary>
        Task<byte[]> DownloadOtherEntryReportAsync(Section section, OtherEntry entry, CancellationToken cancellationToken, bool forSigning = false);

        Task UploadOtherEntryReportAsync(Section section, OtherEntry entry, string fileName,
                                    CancellationToken cancellationToken, Stream stream);

        /// <summary>
        /// Takes the same parameters as the plain report upload, as a separate authorized-report
        /// call.
        /// </summary>
        Task UploadOtherEntryAuthorizedReportAsync(Section section, OtherEntry entry, string fileName,
                                    CancellationToken cancellationToken, Stream stream);
        Task<List<OtherEntryNotificationModel>> GetOtherEntryNotificationsListAsync(Section section, OtherEntry entry);
        /// <summary>
        /// The persons are identified by the ids given in authorizedPersonIds.
        /// </summary>
        Task PostSendOtherEntryNotificationAsync(Section section, OtherEntry entry, int[] authorizedPersonIds);
        Task<OtherEntryLookupsModel> GetLookupsAsync(Section section);
        Task<List<string>> GetOtherEntrySpecificationsAsync(Section section, string specification);
        Task<OtherEntry> GetEntryAsync(OtherEntry entry, Section section, DateTime date);
    }
}
