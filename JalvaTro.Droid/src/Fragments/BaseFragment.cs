/*
 * Provides an MvvmCross base fragment. It inflates a bound layout whose id each subclass supplies
 * and takes the toolbar from the host when the host is a MainActivity. While the fragment is
 * resumed it listens for DeltaDataUpdatedMessage. The messenger is resolved lazily and cached.
 * Incoming messages go to OnDeltaDataUpdatedMessage, which subclasses override. Drawer-toggle
 * calls run only when a toolbar was found and DrawerToggle holds a value.
 */
using System;

using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using JalvaTro.Core.Utils;
using JalvaTro.Droid.Activities;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.AppCompat;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using Acr.UserDialogs;

namespace JalvaTro.Droid.Fragments
{
    public abstract class BaseFragment : MvxFragment
    {
        private MvxSubscriptionToken _token;
        private IMvxMessenger _messenger;

        protected BaseFragment()
        {
            // Android keeps a retained fragment object across activity re-creation, such as a
            // rotation, so fields set on it survive.
            RetainInstance = true;
        }

        protected BaseFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Layout resource id that OnCreateView inflates with bindings against this fragment's view
        /// model.
        /// </summary>
        protected abstract int FragmentId { get; }

        protected Toolbar Toolbar { get; private set; }

        protected MvxActionBarDrawerToggle DrawerToggle { get; private set; }

        protected IMvxMessenger MvxMessenger
        {
            get
            {
                // Resolved from the IoC container on first access and reused afterwards.
                this._messenger = this._messenger ?? Mvx.IoCProvider.Resolve<IMvxMessenger>();
                return this._messenger;
            }
        }

        protected bool ShowHamburgerMenu { get; set; } = true;

        public override void OnResume()
        {
            // The subscription is weak, so the token is kept in _token to hold it alive. OnPause
            // removes it, so only a resumed fragment gets messages.
            this._token = this.MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(this.OnDeltaDataUpdatedMessage, MvxReference.Weak);
            base.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            this.MvxMessenger.Unsubscribe<DeltaDataUpdatedMessage>(this._token);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The base result is discarded. This BindingInflate call supplies the view, so the
            // layout's bindings attach to this fragment.
            var view = this.BindingInflate(this.FragmentId, null);

            var mainActivity = this.Activity as MainActivity;
            // Toolbar stays null under any other host activity, which turns off both DrawerToggle
            // calls below.
            this.Toolbar = mainActivity?.Toolbar;

            return view;
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            if (this.Toolbar != null)
            {
                this.DrawerToggle?.OnConfigurationChanged(newConfig);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (this.Toolbar != null)
            {
                this.DrawerToggle?.SyncState();
            }
        }

        /// <summary>
        /// Default handler does nothing. Subclasses override it to react while resumed.
        /// </summary>
        protected virtual void OnDeltaDataUpdatedMessage(DeltaDataUpdatedMessage obj)
        {
            return;
        }

        /// <summary>
        /// Hides the base member. The cast throws InvalidCastException when the host is not an
        /// MvxActivity.
        /// </summary>
        public new MvxActivity ParentActivity => (MvxActivity)Activity;
    }
}
