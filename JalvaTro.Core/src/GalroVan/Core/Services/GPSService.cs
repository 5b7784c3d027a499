/*
 * Wraps Xamarin.Essentials geolocation so that each location call first ensures when-in-use
 * location permission. Each Get method awaits GetGPSPermitssions, which checks the status, asks
 * once if it isn't granted, and throws PermissionException, so no location is requested without
 * permission.
 */
using JalvaTro.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalroVan.Core.Services
{
    public class GPSService
    {
        public GPSService()
        {
        }

        public async Task<Location> GetLocationAsync()
        {
            await GetGPSPermitssions();
            return await Geolocation.GetLocationAsync();
        }

        public async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            await GetGPSPermitssions();
            return await Xamarin.Essentials.Geolocation.GetLocationAsync(request);
        }

        public async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            await GetGPSPermitssions();
            return await Geolocation.GetLocationAsync(request, cancelToken);
        }

        /// <summary>
        /// The permission step runs here too, even though this returns a cached fix.
        /// </summary>
        public async Task<Location> GetLastKnownLocationAsync()
        {
            await GetGPSPermitssions();
            return await Geolocation.GetLastKnownLocationAsync();
        }

        /// <summary>
        /// Virtual, so a subclass can replace how permission is obtained for all four location
        /// calls.
        /// </summary>
        public virtual async Task GetGPSPermitssions()
        {
            var gpsStatus = await GPSPermitssionStatus();
            if (gpsStatus != PermissionStatus.Granted)
            {
                var newValueStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                if (newValueStatus != PermissionStatus.Granted)
                {
                    throw new PermissionException("");
                }
            }
        }

        /// <summary>
        /// Checks without prompting; only GetGPSPermitssions asks the user.
        /// </summary>
        public async Task<PermissionStatus> GPSPermitssionStatus()
        {
            return await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
        }
    }
}
