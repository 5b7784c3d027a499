/*
 * Declares local reads of the user info model and of a project member's picture bytes.
 */
using JalvaTro.Data;
using System.Threading.Tasks;
using GalroVan.Data.Models.User;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IUserOfflineService : IBaseSyncOfflineService
    {
        Task<UserInfoModel> GetUserInfoAsync();
        Task<byte[]> GetUserPictureAsync(ProjectMember member);
    }
}
