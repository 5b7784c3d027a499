/*
 * Exposes data sync settings for binding, reading and writing each value straight through the
 * ISettings store without a backing field.
 */
using GalroVan.Core.Classes;
using JalvaTro.Core.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.ViewModels.Settings
{
    public class SettingsDatasyncViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the IoC container when the instance is created, before the constructor
        /// body runs.
        /// </summary>
        ISettings AppSettings = Mvx.IoCProvider.Resolve<ISettings>();
        public SettingsDatasyncViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) : base(navigationService, logProvider)
        {
        }

        public string OpenidConfigurationURL
        {
            // When no value is stored under this key, the company default endpoint is returned;
            // the setter stores whatever it is given.
            get { return AppSettings.GetValueOrDefault("pref_openid_configuration_url", JalvaTroCompanySettings.AuthServerEndPointURL); }
            set { AppSettings.AddOrUpdateValue("pref_openid_configuration_url", value); }
        }

        public string APIServerURL
        {
            get { return AppSettings.GetValueOrDefault("pref_api_server_url", JalvaTroCompanySettings.APIServerURL); }
            set { AppSettings.AddOrUpdateValue("pref_api_server_url", value); }
        }

        public bool SyncServerPriority
        {
            // Defaults to true when nothing is stored; SyncDialogHelper reads the same key with a
            // default of false.
            get { return AppSettings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, true); }
            set { AppSettings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, value); }
        }

        public bool NoOfflineEditingMode
        {
            // Defaults to false when nothing is stored under this key.
            get { return AppSettings.GetValueOrDefault(GlobalSettings.NoOfflineEditingModeGlobal, false); }
            set { AppSettings.AddOrUpdateValue(GlobalSettings.NoOfflineEditingModeGlobal, value); }
        }
    }
}
