/*
 * Declares local attachment storage: reading preview and data bytes and storing an attachment. It
 * has two delete paths, DeleteAttachmentAsync returning an int and SyncDeleteAttachmentAsync
 * returning only a Task.
 */
using JalvaTro.Data;

using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IEntryAttachmentOfflineService
    {
        Task<byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment);

        Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment);

        Task<int> DeleteAttachmentAsync(EntryAttachment attachment);

        Task SyncDeleteAttachmentAsync(EntryAttachment attachment);

        Task<int> StoreEntryAttachment(EntryAttachment attachment);
    }
}
