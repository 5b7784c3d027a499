/*
 * Shows the settings screen for DroidAppSettingsViewModel using the activity_settings layout. For
 * as long as the activity exists, it also listens to the app-wide .NET and Android
 * unhandled-exception events. OnCreate subscribes and OnDestroy unsubscribes, so the two must stay
 * paired.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Views;
using JalvaTro.Core.ViewModels.Settings;

namespace JalvaTro.Droid.Activities
{
    /// <summary>
    /// Because orientation, keyboard and screen-size changes are listed, Android does not recreate
    /// the activity for them. The handlers therefore stay subscribed once across a rotation.
    /// </summary>
    [Activity(Label = "Settings", Theme = "@style/MyTheme", Name = "delta.mobile.droid.activities.DroidAppSettings", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class DroidAppSettings : MvxActivity<DroidAppSettingsViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_settings);

            // These handlers are added on every creation and removed again in OnDestroy, so no instance
            // stays attached to the app-wide events.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;
        }

        protected override void OnDestroy()
        {
            AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser -= HandleAndroidException;
            base.OnDestroy();
        }

        /// <summary>
        /// This overload is the one Android calls for activities that persist across restarts; it
        /// only forwards to base and does not set the layout.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
        }

        protected void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is typed as object, so it is cast to read it as an Exception.
            var exception = (Exception)args.ExceptionObject;
        }

        protected void HandleAndroidException(object sender, RaiseThrowableEventArgs args)
        {

        }
    }
}
