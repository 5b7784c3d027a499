/*
 * Fragment shown in the settingsContent container when DroidAppSettingsViewModel is presented,
 * bound to SettingsGeneralViewModel through BaseFragment. It adds nothing beyond naming its layout
 * resource, so the view comes entirely from BaseFragment.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Properties;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Settings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using AndroidX.Preference;
using Plugin.CurrentActivity;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(DroidAppSettingsViewModel), Resource.Id.settingsContent)]
    [Register("DroidAppSettingsGeneralFragment")]
    public class DroidAppSettingsGeneralFragment : BaseFragment<SettingsGeneralViewModel>
    {
        /// <summary>
        /// Layout resource id given to BaseFragment; it is the same id that ProjectsListView
        /// returns.
        /// </summary>
        protected override int FragmentId { get => Resource.Layout.fragment_projects_list; }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Nothing is added to or changed in the base view before it is returned.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            return view;
        }
    }
}
