/*
 * Declares device location access with Xamarin.Essentials types. It gives the last known or
 * current location, optionally from a GeolocationRequest and CancellationToken, plus permission
 * status and request, an availability check and opening settings.
 */
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalroVan.Core.Services
{
    public interface IGPSService
    {
        Task<Location> GetLastKnownLocationAsync();

        Task<Location> GetLocationAsync();

        Task<Location> GetLocationAsync(GeolocationRequest request);

        Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);

        Task<PermissionStatus> GPSPermitssionStatus();

        Task GetGPSPermitssions();

        bool IsGpsAvailable();

        void OpenSettings();
    }
}
