/*
 * Repository for UserInfoModel rows; all of its behaviour comes from RepositoryAsync over the
 * given connection.
 */
using GalroVan.Data.Models.User;
using JalvaTro.Core.DataProvider;

namespace GalroVan.Core.OfflineDataProvider.Repository
{
    public class UserRepository : RepositoryAsync<UserInfoModel>, IUserRepository
    {
        public UserRepository(ISQLiteDBConnection database)
            : base(database)
        {
        }
    }
}
