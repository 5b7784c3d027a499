/*
 * Declares the attachment contract that callers use. It matches the server and local attachment
 * operations, but each one takes a RequiredDataSource that defaults to ServerFirst.
 */
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;

using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IEntryAttachmentService
    {
        Task<byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        /// <summary>
        /// This overload adds a CancellationToken before the optional source argument.
        /// </summary>
        Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment, CancellationToken cancellationToken, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
        Task<int> PostAttachmentAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        Task DeleteAttachmentAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Works on a whole collection for one entry id and Section, takes no RequiredDataSource,
        /// and reports its outcome as a single bool.
        /// </summary>
        Task<bool> SyncAttachmentsToServer(ObservableCollection<EntryAttachment> attachments, int entryId, Section section);
    }
}
