// Stand-in for the Android host (Android can't run here): it does Android's part and no more. It points the app's own
// settings at the server stand-in, launches the launcher activity SplashScreen on the app's UI thread (Setup, App, app
// start, MainActivity with its menu and home screens), prints each screen the app shows, and keeps running until it is stopped.
using System;
using System.Threading;
using Android.App;
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using Plugin.Settings;

namespace JalvaTro.AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            if (!server.EndsWith("/"))
                server += "/";
            CrossSettings.Current.AddOrUpdateValue("pref_api_server_url", server);
            CrossSettings.Current.AddOrUpdateValue("pref_openid_configuration_url", server + ".well-known/openid-configuration");

            // The launch runs on the app's UI thread, as Android's does.
            Application.SynchronizationContext.Send(_ =>
            {
                Application.Context.StartActivity(new Intent(Application.Context, typeof(JalvaTro.Droid.SplashScreen)));
                var presenter = (MvxAndroidViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
                foreach (var shown in presenter.Shown)
                    Console.WriteLine("shown: " + shown);
                presenter.ViewShown += (sender, shown) => Console.WriteLine("shown: " + shown);
            }, null);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            Console.WriteLine("The app is running against " + server + "; Ctrl+C stops it.");
            stop.Wait();
            return 0;
        }
    }
}
