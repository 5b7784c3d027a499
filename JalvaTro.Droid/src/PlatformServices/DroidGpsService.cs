/*
 * Reports whether the GPS location provider is switched on, and opens the system location settings
 * so the user can turn it on.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Android.App;
using GalroVan.Core.Services;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidGpsService : GPSService, IGPSService
    {
        public bool IsGpsAvailable()
        {
            bool bollCanGetLocation = false;

            // Only the GPS provider is checked, so a device with network location alone still
            // reports false.
            var vLocationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

            // Checking GPS is enabled
            if (!vLocationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                bollCanGetLocation = false; // Can't get current location when GPS is disabled
            }
            else {
                bollCanGetLocation = true;
            }

            return bollCanGetLocation;
        }

        public void OpenSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            // NewTask is needed because the start comes from the application context.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
      
    }

}
