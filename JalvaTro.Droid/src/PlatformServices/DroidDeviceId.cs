/*
 * Returns the device's Android ID from secure settings; on Android 8 and later that value differs
 * per app signing key and user.
 */
using System.Text;
using Android.Content;
using Android.Locations;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Android.App;
using JalvaTro.Core.Classes;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidDeviceId : IDeviceId
    {
        public string GetDeviceId()
        {
           return Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
    }

}
