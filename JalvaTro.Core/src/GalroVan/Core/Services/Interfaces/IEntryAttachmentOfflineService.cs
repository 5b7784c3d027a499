/*
 * Contract for keeping entry attachments offline. It covers reading preview or full bytes by
 * attachment or by id, saving an attachment and getting back its id, deleting one locally, and
 * deleting one as part of sync.
 */
using System.Threading.Tasks;

using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IEntryAttachmentOfflineService
    {
        /*Preview for displaying lists */
        Task<byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment);
        Task<byte[]> GetAttachmentPrewiewAsync(int attachmentId);


        Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment);
        Task<byte[]> GetAttachmentDataAsync(int attachmentId);


        Task<int> StoreEntryAttachment(EntryAttachment attachment);


        Task<int> DeleteAttachmentAsync(EntryAttachment attachment);

        /*Delete remote*/
        Task SyncDeleteAttachmentAsync(EntryAttachment attachment);
    }
}
