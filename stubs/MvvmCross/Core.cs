// Stand-in for MvvmCross 7 application and setup (not served): IMvxApplication/MvxApplication (CreatableTypes,
// RegisterAppStart), IMvxAppStart/MvxAppStart<TViewModel>, the plugin framework (IMvxPlugin, [MvxPlugin], IMvxPluginManager),
// the MvxSetup start sequence with its virtual steps, MvxSetupSingleton and the view-to-view-model name mapping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Plugin
{
    public interface IMvxPlugin
    {
        void Load();
    }

    /// <summary>Marks an IMvxPlugin that MvxSetup.LoadPlugins loads when its assembly is referenced.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MvxPluginAttribute : Attribute
    {
    }

    public interface IMvxPluginManager
    {
        IEnumerable<Type> LoadedPlugins { get; }
        void EnsurePluginLoaded<TPlugin>(bool forceLoad = false) where TPlugin : IMvxPlugin;
        void EnsurePluginLoaded(Type type, bool forceLoad = false);
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        readonly List<Type> _loaded = new List<Type>();

        public IEnumerable<Type> LoadedPlugins
        {
            get { lock (_loaded) return _loaded.ToArray(); }
        }

        public void EnsurePluginLoaded<TPlugin>(bool forceLoad = false) where TPlugin : IMvxPlugin => EnsurePluginLoaded(typeof(TPlugin), forceLoad);

        public void EnsurePluginLoaded(Type type, bool forceLoad = false)
        {
            lock (_loaded)
            {
                if (_loaded.Contains(type) && !forceLoad)
                    return;
                ((IMvxPlugin)Activator.CreateInstance(type)).Load();
                if (!_loaded.Contains(type))
                    _loaded.Add(type);
            }
        }
    }
}

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void LoadPlugins(IMvxPluginManager pluginManager);
        void Initialize();
        Task Startup();
        void Reset();
    }

    /// <summary>The app's registrations go in Initialize(): CreatableTypes()...RegisterAsLazySingleton(), RegisterAppStart&lt;T&gt;().</summary>
    public class MvxApplication : IMvxApplication
    {
        public virtual void LoadPlugins(IMvxPluginManager pluginManager) { }

        public virtual void Initialize() { }

        public virtual Task Startup() => Task.CompletedTask;

        public virtual void Reset() { }

        protected IEnumerable<Type> CreatableTypes() => CreatableTypes(GetType().GetTypeInfo().Assembly);

        protected IEnumerable<Type> CreatableTypes(Assembly assembly) => assembly.CreatableTypes();

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart<TViewModel>>();

        protected void RegisterAppStart(IMvxAppStart appStart) => Mvx.IoCProvider.RegisterSingleton(appStart);
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        int _startHasCommenced;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted => _startHasCommenced != 0;

        public void Start(object hint = null) => StartAsync(hint).GetAwaiter().GetResult();

        /// <summary>Runs once: the application's Startup, then the navigation to the first view model.</summary>
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.CompareExchange(ref _startHasCommenced, 1, 0) == 1)
                return;
            await (Application?.Startup() ?? Task.CompletedTask).ConfigureAwait(true);
            await NavigateToFirstViewModel(hint).ConfigureAwait(true);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService) { }

        protected override Task NavigateToFirstViewModel(object hint = null) => NavigationService.Navigate<TViewModel>();
    }

    public interface IMvxNameMapping
    {
        string Map(string inputName);
    }

    /// <summary>"HomeView"/"MainActivity"/"AboutFragment" → "HomeViewModel"/"MainViewModel"/"AboutViewModel".</summary>
    public class MvxPostfixAwareViewToViewModelNameMapping : IMvxNameMapping
    {
        readonly string[] _postfixes;

        public MvxPostfixAwareViewToViewModelNameMapping(params string[] postfixes)
        {
            _postfixes = postfixes;
        }

        public virtual string Map(string inputName)
        {
            foreach (var postfix in _postfixes)
                if (inputName.EndsWith(postfix, StringComparison.Ordinal) && inputName.Length > postfix.Length)
                    return inputName.Substring(0, inputName.Length - postfix.Length) + "ViewModel";
            return inputName + "ViewModel";
        }
    }
}

namespace MvvmCross.Core
{
    public enum MvxSetupState
    {
        Uninitialized,
        InitializingPrimary,
        InitializedPrimary,
        InitializingSecondary,
        Initialized
    }

    public interface IMvxSetup
    {
        void InitializePrimary();
        void InitializeSecondary();
        MvxSetupState State { get; }
    }

    public interface IMvxSetupMonitor
    {
        Task InitializationComplete();
    }

    /// <summary>
    /// The start sequence. InitializePrimary: IoC, logging (IMvxLogProvider, IMvxLog), InitializeFirstChance,
    /// InitializePlatformServices. InitializeSecondary: plugins (LoadPlugins), CreateApp, view-model loader and navigation
    /// service, the app's LoadPlugins and Initialize, view presenter and view dispatcher (also the main-thread dispatchers),
    /// name mapping, InitializeLastChance. Initialize() runs both.
    /// </summary>
    public abstract class MvxSetup : IMvxSetup
    {
        static Type _registeredSetupType;

        protected IMvxLog SetupLog { get; private set; }
        protected IMvxIoCProvider IocProvider { get; private set; }
        public MvxSetupState State { get; private set; }

        public static void RegisterSetupType<TMvxSetup>(params Assembly[] assemblies) where TMvxSetup : MvxSetup, new()
            => _registeredSetupType = typeof(TMvxSetup);

        /// <summary>The registered setup type, else the one concrete subclass of TMvxSetup with a parameterless constructor found in the loaded assemblies.</summary>
        public static TMvxSetup Instance<TMvxSetup>() where TMvxSetup : MvxSetup
        {
            var type = _registeredSetupType;
            if (type == null || !typeof(TMvxSetup).IsAssignableFrom(type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => typeof(TMvxSetup).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                                         && t.GetConstructor(Type.EmptyTypes) != null);
                if (type == null)
                    throw new InvalidOperationException("No setup type found deriving from " + typeof(TMvxSetup).FullName
                                                        + "; call MvxSetup.RegisterSetupType<T>() first");
            }
            return (TMvxSetup)Activator.CreateInstance(type);
        }

        public void Initialize()
        {
            InitializePrimary();
            InitializeSecondary();
        }

        public virtual void InitializePrimary()
        {
            if (State != MvxSetupState.Uninitialized)
                throw new InvalidOperationException("Cannot start primary - as state already " + State);
            State = MvxSetupState.InitializingPrimary;
            IocProvider = InitializeIoC();
            InitializeLoggingServices();
            SetupLog.Trace("Setup: Primary start");
            InitializeFirstChance();
            SetupLog.Trace("Setup: FirstChance end");
            InitializePlatformServices();
            SetupLog.Trace("Setup: PlatformServices end");
            State = MvxSetupState.InitializedPrimary;
        }

        public virtual void InitializeSecondary()
        {
            if (State != MvxSetupState.InitializedPrimary)
                throw new InvalidOperationException("Cannot start secondary - as state is currently " + State);
            State = MvxSetupState.InitializingSecondary;
            SetupLog.Trace("Setup: PluginManagerFramework start");
            var pluginManager = InitializePluginFramework();
            SetupLog.Trace("Setup: Create App");
            var app = CreateApp() ?? throw new InvalidOperationException("CreateApp returned no application");
            IocProvider.RegisterSingleton(app);
            SetupLog.Trace("Setup: NavigationService");
            InitializeNavigationService(app);
            SetupLog.Trace("Setup: App start");
            InitializeApp(pluginManager, app);
            SetupLog.Trace("Setup: ViewDispatcher start");
            InitializeViewDispatcher();
            SetupLog.Trace("Setup: Views start");
            InitializeViewLookup();
            SetupLog.Trace("Setup: LastChance start");
            InitializeLastChance();
            SetupLog.Trace("Setup: Secondary end");
            State = MvxSetupState.Initialized;
        }

        protected virtual IMvxIoCProvider CreateIocProvider() => MvxIoCProvider.Initialize();

        protected virtual IMvxIoCProvider InitializeIoC()
        {
            var ioc = CreateIocProvider();
            ioc.RegisterSingleton<IMvxSetup>(this);
            return ioc;
        }

        public virtual MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.Serilog;

        protected virtual IMvxLogProvider CreateLogProvider()
        {
            switch (GetDefaultLogProviderType())
            {
                case MvxLogProviderType.Serilog:
                    return new SerilogMvxLogProvider();
                default:
                    return new NullMvxLogProvider();
            }
        }

        protected virtual void InitializeLoggingServices()
        {
            var logProvider = CreateLogProvider();
            IocProvider.RegisterSingleton(logProvider);
            SetupLog = logProvider.GetLogFor<MvxSetup>();
            var globalLog = logProvider.GetLogFor("Mvx");
            MvxLog.Instance = globalLog;
            IocProvider.RegisterSingleton(globalLog);
        }

        protected virtual void InitializeFirstChance()
        {
            IocProvider.RegisterSingleton<IMvxViewModelLoader>(CreateViewModelLoader());
        }

        protected virtual void InitializePlatformServices() { }

        protected virtual IMvxViewModelLoader CreateViewModelLoader() => new MvxViewModelLoader();

        protected virtual IMvxPluginManager CreatePluginManager() => new MvxPluginManager();

        protected virtual IMvxPluginManager InitializePluginFramework()
        {
            var pluginManager = CreatePluginManager();
            IocProvider.RegisterSingleton(pluginManager);
            LoadPlugins(pluginManager);
            return pluginManager;
        }

        /// <summary>Loads every [MvxPlugin] IMvxPlugin found in GetPluginAssemblies().</summary>
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
            var pluginTypes = GetPluginAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .Where(t => !t.IsAbstract && typeof(IMvxPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<MvxPluginAttribute>() != null)
                .Distinct();
            foreach (var pluginType in pluginTypes)
                pluginManager.EnsurePluginLoaded(pluginType);
        }

        /// <summary>The loaded assemblies and those that the setup's and application's assemblies reference, directly or not.</summary>
        public virtual IEnumerable<Assembly> GetPluginAssemblies()
        {
            var found = new Dictionary<string, Assembly>();
            foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                found[loadedAssembly.GetName().Name] = loadedAssembly;
            var pending = new Queue<Assembly>(new[] { GetType().Assembly, typeof(MvxSetup).Assembly });
            var visited = new HashSet<string>();
            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                if (!visited.Add(assembly.GetName().Name))
                    continue;
                found[assembly.GetName().Name] = assembly;
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    var name = reference.Name;
                    if (visited.Contains(name) || name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal)
                        || name.StartsWith("Microsoft", StringComparison.Ordinal))
                        continue;
                    try { pending.Enqueue(found.TryGetValue(name, out var loaded) ? loaded : Assembly.Load(reference)); }
                    catch (Exception) { }
                }
            }
            return found.Values;
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeNavigationService(IMvxApplication app)
        {
            IocProvider.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
        }

        protected virtual void InitializeApp(IMvxPluginManager pluginManager, IMvxApplication app)
        {
            app.LoadPlugins(pluginManager);
            SetupLog.Trace("Setup: Application Initialize - On background thread");
            app.Initialize();
        }

        protected virtual IMvxViewPresenter CreateViewPresenter() => null;

        protected virtual IMvxViewDispatcher CreateViewDispatcher() => new MvxViewDispatcher(Presenter);

        IMvxViewPresenter _presenter;

        /// <summary>The presenter from CreateViewPresenter() (null: the view dispatcher runs the view-model lifecycle itself).</summary>
        protected IMvxViewPresenter Presenter => _presenter ?? (_presenter = CreateViewPresenter());

        protected virtual void InitializeViewDispatcher()
        {
            if (Presenter != null)
                IocProvider.RegisterSingleton(Presenter);
            var dispatcher = CreateViewDispatcher();
            IocProvider.RegisterSingleton(dispatcher);
            IocProvider.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
        }

        protected virtual IMvxNameMapping CreateViewToViewModelNaming() => new MvxPostfixAwareViewToViewModelNameMapping("View", "Activity", "Fragment");

        protected virtual void InitializeViewLookup()
        {
            IocProvider.RegisterSingleton(CreateViewToViewModelNaming());
        }

        protected virtual void InitializeLastChance() { }
    }

    /// <summary>
    /// Runs a platform's setup once: EnsureInitialized() runs InitializePrimary and InitializeSecondary (inline, on the
    /// calling thread); InitializeAndMonitor() then tells the monitor (e.g. a splash screen, which starts the app start)
    /// and returns without waiting for it.
    /// A platform subclass offers a static EnsureSingletonAvailable(...) built on the protected generic one and sets Setup.
    /// </summary>
    public abstract class MvxSetupSingleton : MvxSingleton<MvxSetupSingleton>
    {
        readonly object _lock = new object();
        bool _initialized;

        protected virtual MvxSetup Setup { get; set; }

        protected static TMvxSetupSingleton EnsureSingletonAvailable<TMvxSetupSingleton>() where TMvxSetupSingleton : MvxSetupSingleton, new()
        {
            lock (typeof(MvxSetupSingleton))
                return Instance as TMvxSetupSingleton ?? new TMvxSetupSingleton();
        }

        protected virtual MvxSetup CreateSetup() => MvxSetup.Instance<MvxSetup>();

        public virtual void EnsureInitialized()
        {
            lock (_lock)
            {
                if (_initialized)
                    return;
                if (Setup == null)
                    Setup = CreateSetup();
                if (Setup.State == MvxSetupState.Uninitialized)
                    Setup.InitializePrimary();
                if (Setup.State == MvxSetupState.InitializedPrimary)
                    Setup.InitializeSecondary();
                _initialized = true;
            }
        }

        /// <summary>
        /// In MvvmCross this method starts the secondary stage on a background task and tells the
        /// monitor when that task ends; this stub finishes both stages on the calling thread before
        /// it awaits the monitor.
        /// </summary>
        public virtual async void InitializeAndMonitor(IMvxSetupMonitor setupMonitor)
        {
            EnsureInitialized();
            if (setupMonitor != null)
                await setupMonitor.InitializationComplete().ConfigureAwait(true);
        }
    }
}
