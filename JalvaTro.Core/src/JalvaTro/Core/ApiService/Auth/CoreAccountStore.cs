/*
 * Hands out the platform's Xamarin.Auth account store through the IAccountStore interface.
 */
using Xamarin.Auth;

namespace JalvaTro.Core.ApiService.Auth
{
    public class CoreAccountStore : IAccountStore
    {
        const string AccountStorePaswd = "ACCOUNT_STORE_PASSWORD";

        public AccountStore Create()
        {
            return AccountStore.Create();
        }
    }
}
