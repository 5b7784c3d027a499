using JalvaTro.Core.ApiService.Auth;
using Xamarin.Auth;

namespace JalvaTro.Droid.PlatformServices
{
   
    /// <summary>
    /// <c>JalvaTro.Droid.PlatformServices.DroidAccountStore</c>
    /// 
    /// This class persistes all account information in between app sessions.
    /// 
    /// @see <see href="https://github.com/xamarin/Xamarin.Auth/wiki/Xamarin.Auth-for-Xamarin.iOS-and-Xamarin.Android">Xamarin Authentication Framework - Xamarin.iOS and Xamarin.Android.</see>
    /// </summary>
    public class DroidAccountStore : IAccountStore
    {
        /// <summary>
        /// AccountStore password
        /// </summary>
        private const string AccountStorePaswd = "ACCOUNT_STORE_PASSWORD";

        /// <summary>
        /// Opens the Xamarin.Auth account store, which keeps account data between app sessions and
        /// is unlocked with the constant password.
        /// </summary>
        public AccountStore Create()
        {
            return AccountStore.Create(AccountStorePaswd);
        }
    }
}
