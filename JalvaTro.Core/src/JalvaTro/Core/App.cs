using Acr.UserDialogs;
using GalroVan.Core.Classes;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Sync.SyncAdapters;
using JalvaTro.Core.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core
{
    /// <summary>
    /// The MvvmCross application that the platform Setup creates: registers what Core's constructors take and starts
    /// on MainViewModel, which opens the menu and home screens.
    /// </summary>
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            Mvx.IoCProvider.RegisterSingleton<ISettings>(CrossSettings.Current);
            Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(UserDialogs.Instance);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMyRestClient, MyRestClient>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISQLiteDBConnection, SQLiteDBConnection>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAuthCredential, AuthCredential>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<LocalIdGenerator, LocalIdGenerator>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<JalvaTroState, JalvaTroState>();

            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            CreatableTypes().EndingWith("Repository").AsInterfaces().RegisterAsLazySingleton();

            // The connectivity service is taken both by its class and by its interfaces: one instance serves both.
            Mvx.IoCProvider.RegisterSingleton<ConnectivityService>(() => (ConnectivityService)Mvx.IoCProvider.Resolve<IConnectivityService>());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<DaySyncService, DaySyncService>();

            RegisterAppStart<MainViewModel>();
        }
    }
}
