/*
 * Configures MvvmCross for the Android app and defines the launcher splash screen. Setup picks
 * Serilog writing to a file, registers the platform services before base initialization and hooks
 * three process-wide exception events into ILog. After base initialization it registers the
 * authentication and store services, and it adds two custom binding targets. SplashScreen shows
 * the installed version and, when started with a nonzero ProjectId extra, records it in the
 * StartAppState singleton.
 */
using Android.Content;
using System;
using JalvaTro.Core;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Core.Services;
using JalvaTro.Droid.Classes;
using JalvaTro.Droid.PlatformServices;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using JalvaTro.Droid.CustomBindings;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using GalroVan.Core.Services;
using Serilog;

namespace JalvaTro.Droid
{
    public class Setup : MvxAndroidSetup<App>
    {      

        public override MvvmCross.Logging.MvxLogProviderType GetDefaultLogProviderType()
        {
            return MvvmCross.Logging.MvxLogProviderType.Serilog;
        }

       
        public Setup() : base()
        {
        }

        public Setup(Context applicationContext) : base()
        {
            var store = new DroidAppStore();
        }


        protected override IMvxLogProvider CreateLogProvider()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/log.txt";
      
            // Everything from Verbose up is written to one file that never rolls by time;
            // 1073741824 is 1 GiB, and without rollOnFileSizeLimit Serilog stops writing once the
            // file reaches it, so the 31-file retention has no effect.
            Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .WriteTo.File(path, rollingInterval: RollingInterval.Infinite, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31)
            .CreateLogger();

            // The static logger is set first because the Serilog provider chosen by
            // GetDefaultLogProviderType writes through it.
            return base.CreateLogProvider();
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        protected override void InitializeFirstChance()
        {
            // RegisterType builds a new instance on each resolve, RegisterSingleton keeps the
            // given object, and ConstructAndRegisterSingleton builds one now, filling its
            // constructor parameters from the container.
            Mvx.IoCProvider.RegisterType<IDocumentViewer, DroidDocumentViewer>();
            Mvx.IoCProvider.RegisterSingleton<IAccountStore>(new DroidAccountStore());
            Mvx.IoCProvider.RegisterSingleton<IDbContextAsync>(new DbContextDroidAsync());
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IDbContext, DbContextDroid>();
            Mvx.IoCProvider.RegisterType<IGPSService, DroidGpsService>();
            Mvx.IoCProvider.RegisterType<IAppLoader, DroidAppLoader>();
            Mvx.IoCProvider.RegisterType<IDeviceId, DroidDeviceId>();
            Mvx.IoCProvider.RegisterType<IScreenLockService, DroidScreenLockService>();
            Mvx.IoCProvider.ConstructAndRegisterSingleton<ILog, DroidLog>();
            

            // Each handler resolves ILog at the moment of the failure and only logs the message;
            // none of them marks the exception handled or observed.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += HandleUnhandledTaskExcetion;

            base.InitializeFirstChance();

            // SplashScreen resolves this singleton to store a ProjectId passed in its launch
            // intent.
            Mvx.IoCProvider.ConstructAndRegisterSingleton<StartAppState, StartAppState>();
           
        }



        protected void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception exception = (Exception)args.ExceptionObject;

            Mvx.IoCProvider.Resolve<ILog>().AddLog("Error UnhandledException : " + exception.Message);

        }

        protected void HandleAndroidException(object sender, Android.Runtime.RaiseThrowableEventArgs args)
        {
            Mvx.IoCProvider.Resolve<ILog>().AddLog("Error AndroidException : " + args.Exception.Message);

        }


        protected void HandleUnhandledTaskExcetion(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
            Mvx.IoCProvider.Resolve<ILog>().AddLog("Error UnhandledTaskExcetion : " + args.Exception.Message);
        }



        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();

            // Lazy registration builds the service on first resolve, so ISettings and
            // IAuthCredential only need to be registered by then.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAuthenticationService, DroidAuthenticationService>();
            Mvx.IoCProvider.RegisterType<IAppGallery, DroidAppStore>();

        }


        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);          

            // Lets layouts bind the Syncfusion calendar's SelectedDate property through
            // SFCalendarSelectedDateTargetBinding.
            registry.RegisterPropertyInfoBindingFactory(
            typeof(SFCalendarSelectedDateTargetBinding),
            typeof(Com.Syncfusion.Calendar.SfCalendar),
            "SelectedDate");

           
            // Layouts can use DecimalText as a binding target on any EditText; each bound field
            // gets its own DecimalEditTextTargetBinding.
            registry.RegisterCustomBindingFactory(
            "DecimalText",
            (Android.Widget.EditText inputField) => new DecimalEditTextTargetBinding(inputField)
            );

        }
     

        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            return base.CreateViewDispatcher();
        }

        protected override IMvxNameMapping CreateViewToViewModelNaming()
        {
            return base.CreateViewToViewModelNaming();
        }
    }

    /// <summary>
    /// The app's entry activity; NoHistory keeps it off the back stack, so Back from the next
    /// screen does not return here.
    /// </summary>
    [Android.App.Activity(
        MainLauncher = true,
        Theme = "@style/Theme.Splash", 
        NoHistory = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.activity_splash)
        {
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {

            base.OnCreate(bundle);


            var txtVersion = this.FindViewById<Android.Widget.TextView>(Resource.Id.txtVersion);

            try
            {
                // The package name read depends on the company build; if that package is not
                // found, the catch leaves the version text unchanged.
                if (JalvaTroCompanySettings.IsLPCompany)
                {
                    txtVersion.Text = Android.App.Application.Context.PackageManager
                  .GetPackageInfo("com.elterel.buildary_online_lp", 0).VersionName;
                }
                else
                {
                    txtVersion.Text = Android.App.Application.Context.PackageManager
                  .GetPackageInfo("com.elterel.buildary_online", 0).VersionName;
                }
              
            }
            catch
            {

            }
            var extras = this.Intent.Extras;

            if (extras != null)
            {
                // GetInt returns 0 when ProjectId is absent, so 0 means no project was requested.
                int projectId = extras.GetInt("ProjectId");

                if (projectId != 0)
                {
                    var startAppState = Mvx.IoCProvider.Resolve<StartAppState>();
                    startAppState.ProjectId = projectId;
                    startAppState.ResolveIntentRequest = true;
                }
            }

        }
    }

}
