
/*
 * Declares a connectivity check, with exceptForceOffline false unless the caller passes it.
 */
namespace JalvaTro.Core.ApiService
{
    public interface IConnectivityService
    {
        bool IsConnected(bool exceptForceOffline = false);
    }
}
