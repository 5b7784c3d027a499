/*
 * Holds an app-setting repository received through the constructor and implements
 * IAppSettingOfflineService, an interface with no members, so the class exposes no operations of
 * its own.
 */
using GalroVan.Core.OfflineDataProvider.Repository;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Data;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace GalroVan.Core.Services.Implementations
{
    public class AppSettingOfflineService : IAppSettingOfflineService
    {
        private IAppSettingRepository Repository { get; set; }

        public AppSettingOfflineService(IAppSettingRepository repository)
        {
            Repository = repository;
        }
    }
}
