/*
 * Settings header list shown in DroidAppSettingsViewModel's settings container. It inflates the
 * bound header layout against SettingsHeadersViewModel and fills in a version line.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Settings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using JalvaTro.Core;
using Android.App;
using Android.Content.PM;

namespace JalvaTro.Droid.Fragments
{
    [Register("delta.mobile.droid.fragments.SettingsHeadersFragment")]
    [MvxFragmentPresentation(typeof(DroidAppSettingsViewModel), Resource.Id.settingsContent)]
    public class SettingsHeadersFragment : MvxFragment<SettingsHeadersViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.fragment_settings_headers, null);
            TextView VersionText = view.FindViewById<TextView>(Resource.Id.txtVersion);
            // The version line joins the localized label with this package's VersionName, queried
            // with no flags; label L and version name V give "L: V".
            VersionText.Text = ViewModel.GetResourceString("common_Version") + ": " + Application.Context.ApplicationContext.PackageManager
                .GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
            return view;
        }
    }
}
