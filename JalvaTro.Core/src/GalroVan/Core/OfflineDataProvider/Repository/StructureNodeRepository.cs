/*
 * Repository for StructureNodeOfflineModel rows; all of its behaviour comes from RepositoryAsync
 * over the given connection.
 */
using JalvaTro.Core.DataProvider;
using GalroVan.Data;

namespace GalroVan.Core.OfflineDataProvider.Repository
{
    public class StructureNodeRepository : RepositoryAsync<StructureNodeOfflineModel>, IStructureNodeRepository
    {
        public StructureNodeRepository(ISQLiteDBConnection database)
            : base(database)
        {
        }
    }
}
