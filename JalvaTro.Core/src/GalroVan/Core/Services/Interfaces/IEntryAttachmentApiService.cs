/*
 * Declares server-facing attachment operations: fetching an attachment's preview or data bytes,
 * posting an attachment for an int result, and deleting one. The data read has an overload that
 * accepts a CancellationToken.
 */
using JalvaTro.Data;

using System.Threading;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IEntryAttachmentApiService
    {
        Task<byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment);

        Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment);
        Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment, CancellationToken cancellationToken);

        Task<int> PostAttachmentAsync(EntryAttachment attachment);

        Task DeleteAttachmentAsync(EntryAttachment attachment);
    }
}
