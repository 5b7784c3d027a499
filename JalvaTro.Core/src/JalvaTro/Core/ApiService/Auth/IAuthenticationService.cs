/*
 * Declares Xamarin.Auth login, returning the authenticator's completion arguments, plus token and
 * user-info retrieval.
 */
using System.Threading.Tasks;
using Xamarin.Auth;

namespace JalvaTro.Core.ApiService.Auth
{
    public interface IAuthenticationService
    {
        Task<string> GetToken();
        Task<AuthenticatorCompletedEventArgs> LoginAsync();
        Task<DeltaUserInfo> GetUserInfo();
    }
}
