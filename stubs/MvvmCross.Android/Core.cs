// Stand-in for MvvmCross 7 Android setup (MvvmCross.Platforms.Android.Core, .Platforms.Android, .Services; not served):
// MvxAndroidSetup on the core MvxSetup start sequence (platform services IMvxAndroidGlobals and
// IMvxAndroidCurrentTopActivity, the Android view presenter and the view dispatcher on the UI thread, the binding
// registry filled by FillTargetFactories in InitializeLastChance), MvxAndroidSetupSingleton that runs it once, and
// MvxBroadcastReceiver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }

    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>The activity on top of the Android stand-in host's activity stack.</summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => Instrumentation.Instance.CurrentActivity;
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup : MvxSetup, IMvxAndroidGlobals
    {
        Context _applicationContext;

        protected MvxAndroidSetup() { }

        public virtual void PlatformInitialize(Context applicationContext) => _applicationContext = applicationContext;

        public Context ApplicationContext => _applicationContext ?? Application.Context;

        /// <summary>The assemblies whose activities and fragments the presenter shows (the setup's).</summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies() => new[] { GetType().Assembly };

        protected override void InitializePlatformServices()
        {
            base.InitializePlatformServices();
            Mvx.IoCProvider.RegisterSingleton<Platforms.Android.IMvxAndroidGlobals>(this);
            Mvx.IoCProvider.RegisterSingleton<Platforms.Android.IMvxAndroidCurrentTopActivity>(new Platforms.Android.MvxAndroidCurrentTopActivity());
        }

        protected override IMvxViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(GetViewAssemblies());

        protected override MvvmCross.Views.IMvxViewDispatcher CreateViewDispatcher() => new Views.MvxAndroidViewDispatcher(Presenter);

        protected override void InitializeLastChance()
        {
            InitializeBindingBuilder();
            base.InitializeLastChance();
        }

        protected virtual void InitializeBindingBuilder() => new MvxAndroidBindingBuilder().DoRegistration(FillTargetFactories);

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();
    }

    /// <summary>The one setup of the process: EnsureSingletonAvailable(context) finds the app's MvxAndroidSetup subclass; EnsureInitialized runs it once.</summary>
    public class MvxAndroidSetupSingleton : MvxSetupSingleton
    {
        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            var instance = EnsureSingletonAvailable<MvxAndroidSetupSingleton>();
            instance._applicationContext = applicationContext ?? instance._applicationContext;
            return instance;
        }

        Context _applicationContext;

        protected override MvxSetup CreateSetup()
        {
            var setup = MvxSetup.Instance<MvxAndroidSetup>();
            setup.PlatformInitialize(_applicationContext ?? Application.Context);
            return setup;
        }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>The view dispatcher on Android's UI thread (the main looper): actions from other threads are posted to it.</summary>
    public class MvxAndroidViewDispatcher : MvvmCross.Views.MvxViewDispatcher
    {
        public MvxAndroidViewDispatcher(IMvxViewPresenter presenter) : base(presenter) { }

        public override bool IsOnMainThread => global::Android.OS.Looper.MainLooper.IsCurrentThread;

        protected override void PostToMainThread(Action action) => Application.SynchronizationContext.Post(_ => action(), null);
    }
}

namespace MvvmCross.Platforms.Android.Services
{
    /// <summary>A receiver that makes sure the app's setup has run before it handles a broadcast.</summary>
    public class MvxBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Core.MvxAndroidSetupSingleton.EnsureSingletonAvailable(context?.ApplicationContext).EnsureInitialized();
        }
    }
}

namespace MvvmCross.Plugin.Color.Platforms.Android
{
    public static class MvxColorExtensions
    {
        public static global::Android.Graphics.Color ToNativeColor(this System.Drawing.Color color)
            => new global::Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
