/*
 * Declares checks for device encryption and an enabled screen lock.
 */
namespace GalroVan.Core.Services
{
    public interface IScreenLockService
    {
        bool IsEncrypted();

        bool IsScreenLockEnabled();

    }
}
