/*
 * Identification screen shown in MainViewModel's content frame and bound to
 * IdentificationFragmentViewModel. It picks its layout and sets the hamburger-menu flag, then lets
 * BaseFragment build the view.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core;
using JalvaTro.Core.ViewModels;
using Java.IO;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace JalvaTro.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("delta.mobile.droid.fragments.IdentificationFragment")]
    public class IdentificationFragmentView : BaseFragment<IdentificationFragmentViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the base call, so anything in BaseFragment.OnCreateView that reads the
            // flag already sees true.
            ShowHamburgerMenu = true;

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        protected override int FragmentId
        {
            get => Resource.Layout.fragment_identification;
        }
    }
}
