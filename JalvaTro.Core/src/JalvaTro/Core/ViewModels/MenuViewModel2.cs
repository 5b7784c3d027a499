/*
 * Defines a menu view model that behaves exactly as MenuViewModel: it declares no members of its
 * own and only forwards its dependencies to the base constructor.
 */
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Core.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.WebBrowser;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services;

namespace JalvaTro.Core.ViewModels
{
    public class MenuViewModel2 : MenuViewModel
    {
        /// <summary>
        /// Parameters are passed to the base in the order they arrive, so any change to the
        /// MenuViewModel constructor signature must be mirrored here.
        /// </summary>
        public MenuViewModel2(IMvxNavigationService navigationService,
            JalvaTroState jalvaTroState,
            ILog log,
            IMvxLogProvider logProvider,
            IDbContextAsync dbContextAsync,
            IAuthCredential authCredential,
            IAppLoader appLoader,
            IMvxWebBrowserTask webBrowserTask,
            IAuthenticationService authService,
            ISectionService sectionService,
            IDeltaUserDialogService deltaUserDialogService,
            ConnectivityService connectivityService,
            ISettings settings)
            : base(
                  navigationService,
                  jalvaTroState,
                  log,
                  logProvider,
                  dbContextAsync,
                  authCredential,
                  appLoader,
                  webBrowserTask,
                  authService,
                  sectionService,
                  deltaUserDialogService,
                  connectivityService,
                  settings
                  )
        {
   
        }
    }
}
