/*
 * Keeps the signed-in account in secure storage, keyed by the app name, and reads the access token
 * and a base64 profile picture from that account's properties. Save replaces the stored account.
 * When the stored user name changes, Save then throws AuthorizationLoggedUserChangeException,
 * which BaseApiService catches during its re-login path. IsAuthenticated counts any non-blank
 * token as signed in, without checking the token itself.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace JalvaTro.Core.ApiService.Auth
{
    public class AuthCredential : IAuthCredential
    {
        private IAccountStore MyAccountStore;
        /// <summary>
        /// Holds the bytes from the last GetProfileImage call; it stays null until that call runs,
        /// and is set back to null when no picture is found.
        /// </summary>
        byte[] _UserPicture;
        public byte[] UserPicture => _UserPicture;

        public AuthCredential(IAccountStore accountStore)
        {
            MyAccountStore = accountStore;
        }
        string AppName => JalvaTroCompanySettings.AppName;

        public async Task<byte[]> GetProfileImage()
        {
            var userAccount = await GetAccount();

            if (userAccount != null)
            {
                if (userAccount.Properties.ContainsKey("picture"))
                {
                    if (string.IsNullOrEmpty(userAccount.Properties["picture"]) == false)
                    {
                        // The picture property holds base64 text; Convert.FromBase64String throws
                        // FormatException if the text is not valid base64.
                        var temp = System.Convert.FromBase64String(userAccount.Properties["picture"]);
                        _UserPicture = temp;
                        return temp;
                    }
                }
            }
            _UserPicture = null;
            return null;
        }

        public async Task<Account> GetAccount()
        {
            var accounts = await SecureStorageAccountStore.FindAccountsForServiceAsync(AppName);
            if (accounts.Count == 0)
            {
                return null;
            }
            else
            {
                return accounts.First();
            }
        }

        

        public async Task<string> GetToken()
        {
            var accounts = await SecureStorageAccountStore.FindAccountsForServiceAsync(AppName);
            if (accounts.Count == 0)
            {
                return null;
            }
            else
            {
                var t = accounts.First().Properties["access_token"];
                return t;
            }
        }

        public async Task Save(Account account)
        {
            // The previous account is read before Delete, because afterwards it can no longer be
            // found and the user-name comparison would never fire.
            var orginalAccount = await GetAccount();
            Delete();
            await SecureStorageAccountStore.SaveAsync(account, AppName);
            
            // A first sign-in, with no previous account, or the same user signing in again raises
            // nothing. The exception comes only after the new account is already saved.
            if(orginalAccount != null && orginalAccount.Username != account.Username)
                FireUserChange();
        }

        void FireUserChange()
        {
            throw new AuthorizationLoggedUserChangeException();
        }

        public void Delete()
        {
            SecureStorageAccountStore.Delete(AppName);
        }

        public async Task<bool> IsAuthenticated()
        {
            var token = await GetToken();
            return string.IsNullOrWhiteSpace(token) ? false : true;
        }
    }
}
