/*
 * Declares access to a stored Xamarin.Auth Account: save, read and delete it, get its token and
 * profile image, and check authentication.
 */
using System.Threading.Tasks;
using Xamarin.Auth;

namespace JalvaTro.Core.ApiService.Auth
{
    public interface IAuthCredential
    {
        Task<byte[]> GetProfileImage();
        Task<Account> GetAccount();
        Task<string> GetToken();
        Task Save(Account account);
        void Delete();
        Task<bool> IsAuthenticated();
    }
}
