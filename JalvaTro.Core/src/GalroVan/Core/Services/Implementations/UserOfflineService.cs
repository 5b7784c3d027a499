using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.OfflineDataProvider.Repository;
using JalvaTro.Data;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.DataProvider;
using GalroVan.Data.Models.User;
using GalroVan.Data.Models;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Offline user lookups, which currently always return null.
    /// </summary>
    public class UserOfflineService : IUserOfflineService
    {
        private IUserRepository Repository { get; set; }

        /// <summary>
        /// Initialize a new instance of the <see cref="UserOfflineService"/> class.
        /// </summary>
        public UserOfflineService(IUserRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Asynchronously gets user info
        /// </summary>
        public async Task<UserInfoModel> GetUserInfoAsync()
        {
            return null;
        }

        /// <summary>
        /// Asynchronously gets a user picture
        /// </summary>
        public async Task<byte[]> GetUserPictureAsync(ProjectMember member)
        {
            return null;
        }
    }
}
