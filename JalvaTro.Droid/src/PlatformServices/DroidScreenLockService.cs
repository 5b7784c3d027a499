/*
 * Reads device security state from Android system services.
 */
using Android.App;
using Android.App.Admin;
using Android.Content;
using GalroVan.Core.Services;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidScreenLockService: IScreenLockService
    {
        public bool IsScreenLockEnabled()
        {
            // True when a PIN, pattern or password is set, or the SIM is locked.
            return ((KeyguardManager)Application.Context.GetSystemService(Context.KeyguardService)).IsDeviceSecure;           
        }

        public bool IsEncrypted()
        {
            var devicePolicyManager = (DevicePolicyManager)Application.Context.GetSystemService(Context.DevicePolicyService);
            // Activating and every active status count as encrypted; Unsupported and Inactive, the
            // lower values, do not.
            var deviceEncrypted = (int)devicePolicyManager.StorageEncryptionStatus > (int)EncryptionStatus.Inactive;

            return deviceEncrypted;
        }
    }

}
