/*
 * Base activity for the app's screens. OnCreate sets the subclass's LayoutResource as content; if
 * that layout has a toolbar view, it becomes the action bar with an up button, and pressing up
 * goes through OnBackPressed. It also hooks the domain and Android unhandled-exception events for
 * the activity's lifetime.
 */
using System;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using MvvmCross.Platforms.Android.Views;
using Android.Content;

namespace JalvaTro.Droid.Views
{
    public abstract class BaseView : MvxActivity
    {
        /// <summary>
        /// Layout set as content in OnCreate; it has to be set before the toolbar lookup that
        /// follows.
        /// </summary>
        protected abstract int LayoutResource { get; }
        protected Toolbar Toolbar { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // These handlers are added on every OnCreate and removed again in OnDestroy, so each
            // activity holds its subscription only while it exists.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;

            SetContentView(LayoutResource);
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            // Layouts without a toolbar view get no action bar setup.
            if (Toolbar != null)
            {
                SetSupportActionBar(Toolbar);

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }
        }      

        protected override void OnDestroy()
        {
            AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= HandleAndroidException;

            base.OnDestroy();
        }

        protected void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = (Exception)args.ExceptionObject;

        }

        protected void HandleAndroidException(object sender, Android.Runtime.RaiseThrowableEventArgs args)
        {

        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // Up acts like the back button, and the base handler still runs afterwards, its result
            // being returned.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
