/*
 * Shows the about dialog. MvvmCross presents it as a dialog fragment bound to AboutViewModel, and
 * OnCreateView inflates the bound layout and fills two text views from the installed package's
 * info.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Helper;
using JalvaTro.Droid.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace JalvaTro.Droid.Fragments
{
    [MvxDialogFragmentPresentation]
    [Register("AboutView")]
    public class AboutView : BaseDialogFragment<AboutViewModel>
    {
        public AboutView()
        {
        }

        protected AboutView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            base.OnCreateView(inflater, container, savedInstanceState);

            // The bound layout is inflated here without a parent, and this view is the one
            // returned; the view produced by base.OnCreateView above is not used.
            var view = this.BindingInflate(Resource.Layout.AboutView, null);

            var versionTextView = view.FindViewById<TextView>(Resource.Id.versionstring);

            versionTextView.Text = Application.Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;

            var versionDetailTextView = view.FindViewById<TextView>(Resource.Id.versiondetailstring);

            // VersionCode is padded with leading zeros to at least four characters, so 37 becomes
            // "0037", while a code of four or more digits is shown as it is.
            versionDetailTextView.Text = Application.Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionCode.ToString().PadLeft(4, '0');

            return view;
        }

        protected override int FragmentId => Resource.Layout.AboutView;
    }
}
