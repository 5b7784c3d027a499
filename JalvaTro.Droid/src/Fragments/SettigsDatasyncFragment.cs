/*
 * Preference screen for data-sync settings, shown in DroidAppSettingsViewModel's settings
 * container and bound to SettingsDatasyncViewModel. OnCreatePreferences loads the preference XML,
 * and OnCreateView then finds preferences by key, binds the server URLs and sync switches to the
 * view model, and sets localized titles. While resumed, the fragment listens to the default shared
 * preferences. A changed OpenID URL only refreshes its summary. A changed API server URL also runs
 * the diary service's DeleteAllLastAsync and navigates to HomeViewModel.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using GalroVan.Core.Classes;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Settings;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using System;
using System.Threading.Tasks;
using AndroidX.Preference;
using Plugin.CurrentActivity;
using Microsoft.AppCenter.Crashes;
using CoreResources = JalvaTro.Core.Properties.Resources;

namespace JalvaTro.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(DroidAppSettingsViewModel), Resource.Id.settingsContent)]
    [Register("delta.mobile.droid.fragments.SettigsDatasyncFragmentView")]
    public class SettigsDatasyncFragment : MvxPreferenceFragment<SettingsDatasyncViewModel>, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        /// <summary>
        /// Found by key in OnCreateView; the change listener reads the two URL preferences, so they
        /// must be set before changes arrive.
        /// </summary>
        private EditTextPreference openidConfigurationURL;
        private EditTextPreference apiServerURL;
        private PreferenceCategory authServerSettingsCategory;
        private PreferenceCategory apiServerSettingsCategory;

        private SwitchPreference syncNoOfflineEditingMode;
        private SwitchPreference syncServerPriority;
        private PreferenceCategory syncSettingsCategory;

        /// <summary>
        /// Resolved in OnCreateView and used by the listener when the API server URL changes.
        /// </summary>
        IDiaryService diaryService;
        IMvxNavigationService navigationService;

        public SettigsDatasyncFragment()
        {

        }
        public SettigsDatasyncFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
                
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // PreferenceFragmentCompat has already run OnCreatePreferences by this point, so
            // FindPreference below can resolve the keys from the loaded XML.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            diaryService = Mvx.IoCProvider.Resolve<IDiaryService>();
            navigationService = ViewModel.navigationService;

            // An exception anywhere in this block skips the remaining lookups, bindings and
            // titles, but the view is still returned.
            try
            {
                authServerSettingsCategory = (PreferenceCategory)FindPreference("pref_key_auth_server_settings");
                apiServerSettingsCategory = (PreferenceCategory)FindPreference("pref_key_api_server_settings");                

                openidConfigurationURL = (EditTextPreference)this.FindPreference("pref_openid_configuration_url");                
                apiServerURL = (EditTextPreference)this.FindPreference("pref_api_server_url");

                syncSettingsCategory = (PreferenceCategory)this.FindPreference("pref_sync_settings_category");

                // These two keys come from GlobalSettings constants and must match keys in the
                // preference XML for the casts to succeed.
                syncServerPriority = (SwitchPreference)FindPreference(GlobalSettings.ServerSyncPriorityPreference);                
                syncNoOfflineEditingMode = (SwitchPreference)FindPreference(GlobalSettings.NoOfflineEditingModeGlobal);

                var set = this.CreateBindingSet<SettigsDatasyncFragment, SettingsDatasyncViewModel>();

                // Each URL preference binds both Text and Summary to the same property, so its
                // summary line shows the current value.
                set.Bind(openidConfigurationURL)
                    .For(v => v.Text)
                    .To(vm => vm.OpenidConfigurationURL);

                set.Bind(openidConfigurationURL)
                    .For(v => v.Summary)
                    .To(vm => vm.OpenidConfigurationURL);

                set.Bind(apiServerURL)
                    .For(v => v.Text)
                    .To(vm => vm.APIServerURL);

                set.Bind(apiServerURL)
                    .For(v => v.Summary)
                    .To(vm => vm.APIServerURL);

                // The switches are bound two-way, so toggling them writes back to the view model.
                set.Bind(syncNoOfflineEditingMode)
                    .For(v => v.Checked)
                    .To(vm => vm.NoOfflineEditingMode)
                    .TwoWay();

                set.Bind(syncServerPriority)
                    .For(v => v.Checked)
                    .To(vm => vm.SyncServerPriority)
                    .TwoWay();
                // Apply activates the bindings; the titles are then set from the core resource
                // strings.
                set.Apply();

                apiServerURL.Title = CoreResources.ResourceManager.GetString("settings_apiServerURLTitle");
                openidConfigurationURL.Title = CoreResources.ResourceManager.GetString("settings_openidConfigurationURL");
                authServerSettingsCategory.Title = CoreResources.ResourceManager.GetString("settings_authServerCategoryTitle");
                apiServerSettingsCategory.Title = CoreResources.ResourceManager.GetString("settings_apiServerCategoryTitle");

                syncSettingsCategory.Title = CoreResources.ResourceManager.GetString("settings_SyncTitle");
                syncServerPriority.Title = CoreResources.ResourceManager.GetString("settings_SyncServerPriorityTitle");
                syncNoOfflineEditingMode.Title = CoreResources.ResourceManager.GetString("settings_SyncNoOfflineEditingModeTitle");
            }
            catch (Exception)
            {
            }

            return view;
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // Loads the preference hierarchy that OnCreateView later searches by key.
            AddPreferencesFromResource(Resource.Xml.preferences_general_datasync);            
        }

        public override void OnPause()
        {
            base.OnPause();

            // Unregistered here to pair with the registration in OnResume, so changes are handled
            // only while the fragment is resumed.
            PreferenceManager.GetDefaultSharedPreferences(Activity).UnregisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnResume()
        {
            base.OnResume();

            var prefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
            prefs.RegisterOnSharedPreferenceChangeListener(this);
        }

        /// <summary>
        ///     Intercept and process shared preference changes.
        /// </summary>
        /// 
        /// <param name="sharedPreferences">The <see cref="ISharedPreferences" /> instance that the value's changed for.</param>
        /// <param name="key">The setting's key.</param>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // Keys are the same literals used with FindPreference; the summary is refreshed from
            // the preference's current Text.
            if (key == "pref_openid_configuration_url")
            {
                openidConfigurationURL.Summary = openidConfigurationURL.Text;
            }
            else if (key == "pref_api_server_url")
            {
                apiServerURL.Summary = apiServerURL.Text;

                try
                {
                    // Runs the async delete on the thread pool and blocks until it ends; Wait
                    // wraps any failure in AggregateException, which is reported to App Center
                    // Crashes, and navigation still follows.
                    Task.Run(() => diaryService.DeleteAllLastAsync()).Wait();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                // Every API server URL change ends by navigating to the home screen.
                navigationService.Navigate<HomeViewModel>();
            }
        }
    }
}
