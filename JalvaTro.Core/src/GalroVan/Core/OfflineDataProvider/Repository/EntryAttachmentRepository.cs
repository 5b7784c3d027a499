/*
 * Repository for EntryAttachmentOfflineModel rows on RepositoryAsync. CreateTable creates that
 * table through the shared connection before use.
 */
using JalvaTro.Core.DataProvider;
using JalvaTro.Data;
using System.Threading.Tasks;

namespace GalroVan.Core.OfflineDataProvider.Repository
{

	public class EntryAttachmentRepository : RepositoryAsync<EntryAttachmentOfflineModel>, IEntryAttachmentRepository
    {
        public EntryAttachmentRepository(ISQLiteDBConnection database)
            : base(database)
        {
        }

        public async Task CreateTable()
        {
            await Database.CreateTableAsync<EntryAttachmentOfflineModel>();
        }
    }
}
