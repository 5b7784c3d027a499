/*
 * Declares a factory whose Create call yields a Xamarin.Auth AccountStore.
 */
using Xamarin.Auth;

namespace JalvaTro.Core.ApiService.Auth
{
    public interface IAccountStore
    {
        AccountStore Create();
    }
}
