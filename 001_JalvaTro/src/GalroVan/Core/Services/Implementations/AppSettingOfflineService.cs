using GalroVan.Core.OfflineDataProvider.Repository;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes.Settings;
using GalroVan.Data.Structures.Sync;
using GalroVan.Data.Structures.Sync.SyncResults;
using JalvaTro.Data;
using JalvaTro.Data.DataSample;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Holds the settings repository for offline use; the class exposes no members of its own
    /// beyond construction.
    /// </summary>
    public class AppSettingOfflineService : IAppSettingOfflineService
    {
        private IAppSettingRepository Repository { get; set; }

        public AppSettingOfflineService(IAppSettingRepository repository)
        {
            Repository = repository;
        }
    }
}
