/*
 * Repository for domain records; all behavior comes from RepositoryAsync, with nothing added.
 */
namespace JalvaTro.Core.DataProvider
{
    using GalroVan.Data;

    public class DomainRepository : RepositoryAsync<DomainOfflineModel>, IDomainRepository
    {
        public DomainRepository(ISQLiteDBConnection database)
            : base(database)
        {
        }
    }
}
