/*
 * Declares an async repository for offline entry attachments that can also create its table.
 */
using JalvaTro.Core.DataProvider;
using JalvaTro.Data;
using System.Threading.Tasks;

namespace GalroVan.Core.OfflineDataProvider.Repository
{
    public interface IEntryAttachmentRepository : IRepositoryAsync<EntryAttachmentOfflineModel>
    {

        Task CreateTable();

    }
}
