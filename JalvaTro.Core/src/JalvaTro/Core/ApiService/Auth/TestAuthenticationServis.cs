/*
 * Test implementation of IAuthenticationService whose only working member is Login. Login builds
 * an Account holding a fixed access_token string, deletes any stored credential and saves the new
 * account. After a 500 ms delay it returns the account in AuthenticatorCompletedEventArgs.
 * GetToken, GetUserInfo, LoginAsync and LoginOutAsync throw NotImplementedException.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Auth;

namespace JalvaTro.Core.ApiService.Auth
{
    public class TestAuthenticationServis : IAuthenticationService
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Scope { get; set; }

        public string AccessTokenUrl { get; set; }

        public string AuthorizeUrl { get; set; }

        public string RedirectUrl { get; set; }

        public string Token { get; set; }

        public Task<string> GetToken()
        {
            throw new NotImplementedException();
        }

        public Task<DeltaUserInfo> GetUserInfo()
        {
            throw new NotImplementedException();
        }

        public async Task<AuthenticatorCompletedEventArgs> Login(IAuthCredential authCredential)
        {
            var account = new Account();

            // Token keeps the same value that goes into the account's access_token property.
            Token = "YOUR_TEST_ACCESS_TOKEN";
            account.Properties.Add("access_token", Token);

            var res = new AuthenticatorCompletedEventArgs(account);

            // Clears the stored credential before the new account is saved, so only the test
            // account remains.
            authCredential.Delete();

            await authCredential.Save(account);

            await Task.Delay(500);

            return res;

        }

        public Task<AuthenticatorCompletedEventArgs> LoginAsync()
        {
            throw new NotImplementedException();
        }

        public Task LoginOutAsync()
        {
            throw new NotImplementedException();
        }
    }
}
