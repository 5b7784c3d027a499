using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ApiServer;
using JalvaTro.Core.ViewModels;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Plugin.Settings;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// Starts the app the way the Android host does: the server stand-in on a free loopback port, the app's settings
    /// pointing at it, then the launcher activity SplashScreen on the UI thread (Setup, App, MainViewModel with Menu and
    /// Home). Each test moves onto the UI thread first (OnUiThread).
    /// The app's data (settings, accounts, databases) lives in a fresh folder of its own.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "jalvatro-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));

            Server = ApiServerHost.Start(0);
            CrossSettings.Current.AddOrUpdateValue("pref_api_server_url", Server.BaseAddress);
            CrossSettings.Current.AddOrUpdateValue("pref_openid_configuration_url", Server.BaseAddress + ".well-known/openid-configuration");

            Application.SynchronizationContext.Send(_ =>
            {
                Application.Context.StartActivity(new Intent(Application.Context, typeof(JalvaTro.Droid.SplashScreen)));
                Presenter = (MvxAndroidViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
            }, null);
            WaitUntil(() => Shown<HomeViewModel>() != null).GetAwaiter().GetResult();
        }

        public ApiServerHost Server { get; }

        public MvxAndroidViewPresenter Presenter { get; private set; }

        /// <summary>`await app.OnUiThread();` moves the rest of a test onto the app's UI thread, where a user's taps run.</summary>
        public UiThreadAwaitable OnUiThread() => default;

        public struct UiThreadAwaitable : INotifyCompletion
        {
            public UiThreadAwaitable GetAwaiter() => this;
            public bool IsCompleted => Android.OS.Looper.MainLooper.IsCurrentThread;
            public void OnCompleted(Action continuation) => Application.SynchronizationContext.Post(_ => continuation(), null);
            public void GetResult() { }
        }

        /// <summary>The view model of the topmost shown screen of that type.</summary>
        public T Shown<T>() where T : class, IMvxViewModel
            => Presenter.Shown.Select(s => s.ViewModel).OfType<T>().LastOrDefault();

        /// <summary>The home screen, reached through the menu's own Home command when another screen is on top.</summary>
        public async Task<HomeViewModel> Home()
        {
            // Screens closed by earlier tests are let go, as a device's collector lets them go over time: their view
            // models' messenger subscriptions are weak and end with them.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Shown<HomeViewModel>() == null)
                await Shown<MenuViewModel>().ShowHomeCommand.ExecuteAsync();
            await WaitUntil(() => Shown<HomeViewModel>() != null);
            return Shown<HomeViewModel>();
        }

        /// <summary>Home, signed in through its own LoginCommand if nobody is signed in yet.</summary>
        public async Task<HomeViewModel> SignedInHome()
        {
            var home = await Home();
            if (!home.IsAuthenticated)
                await home.LoginCommand.ExecuteAsync();
            Assert.True(home.IsAuthenticated);
            return home;
        }

        public static async Task WaitUntil(Func<bool> condition, int seconds = 20)
        {
            for (var waited = 0; !condition(); waited += 50)
            {
                if (waited > seconds * 1000)
                    throw new TimeoutException("The app did not get there in " + seconds + " s.");
                await Task.Delay(50);
            }
        }

        /// <summary>Stops the server stand-in and removes the app's data folder (the HOME the start set).</summary>
        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Environment.GetEnvironmentVariable("HOME"), true);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
