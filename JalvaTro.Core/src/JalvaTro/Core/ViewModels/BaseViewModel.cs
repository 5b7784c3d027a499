/*
 * Defines the three abstract MvvmCross view-model bases the app's screens build on: one with no
 * navigation parameter, one that takes a parameter, and one that takes a parameter and returns a
 * result. Each one stores the navigation service, rejecting null, and obtains a logger. Each
 * offers a Loaded flag that raises change notification, an indexer and method for localized
 * resource strings, and a messenger that is resolved from the IoC container on every access. The
 * parameterized bases call the parameterless base Prepare and ignore the argument, so derived
 * classes must override Prepare to keep it.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using MvvmCross;
using JalvaTro.Core.Properties;

namespace JalvaTro.Core.ViewModels
{
    public abstract class BaseViewModel : MvxNavigationViewModel, IBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// The logger is created for the non-generic BaseViewModel type in all three classes, so
        /// every derived view model logs under that one category.
        /// </summary>
        protected readonly IMvxLog _log;
        protected bool _Loaded = false;
        public BaseViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) :
            base(logProvider, navigationService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _log = logProvider.GetLogFor<BaseViewModel>();
            // Logged at warning level so every construction shows up even when a higher log level
            // filters out lower levels.
            _log.Warn("Construct : " + this.GetType().ToString());
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }


        /// <summary>
        /// Localized resource string
        /// </summary>
        public string this[string index] => Resources.ResourceManager.GetString(index);

        /// <summary>
        /// Localized resource string
        /// </summary>
        public string GetResourceString(string index)
        {
            return this[index];
        }


        /// <summary>
        /// Resolved from the IoC container on every read, not cached. Subscribers must keep the
        /// tokens they receive, because the property itself holds nothing.
        /// </summary>
        public IMvxMessenger MvxMessenger => Mvx.IoCProvider.Resolve<IMvxMessenger>();


        public void ShowMenu()
        {
            // The navigation task is neither awaited nor returned, so ShowMenu returns before
            // navigation has finished.
            NavigationService.Navigate<MenuViewModel>();
        }

        public void ShowMenu2()
        {
            NavigationService.Navigate<MenuViewModel2>();
        }

        /// <summary>
        /// Loaded
        /// </summary>
        public virtual bool Loaded
        {
            get { return _Loaded; }
            // SetProperty raises PropertyChanged only when the value actually changes.
            protected set { SetProperty(ref _Loaded, value); }
        }

        public IMvxNavigationService navigationService => _navigationService;
        public IMvxLog ViewModelLog => _log;

    }


    public abstract class BaseViewModel<TParameter> : MvxNavigationViewModel<TParameter>, IBaseViewModel where TParameter : class
    {
        private readonly IMvxNavigationService _navigationService;
        protected readonly IMvxLog _log;
        protected bool _Loaded = false;

        protected BaseViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) :
            base(logProvider, navigationService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _log = logProvider.GetLogFor<BaseViewModel>();
        }

        /// <summary>
        /// Localized resource string
        /// </summary>
        public string this[string index] => Resources.ResourceManager.GetString(index);

        /// <summary>
        /// The parameter is dropped here. Subclasses that need it must override Prepare and store
        /// it themselves.
        /// </summary>
        public override void Prepare(TParameter parameter)
        {
            base.Prepare();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        /// <summary>
        /// Localized resource string
        /// </summary>
        public string GetResourceString(string index)
        {
            return this[index];
        }



        public IMvxMessenger MvxMessenger
        {
            get
            {
                // Writes a warning on every access, so frequent reads fill the log.
                _log.Warn("MvxMessenger : " + this.GetType().ToString());
                return Mvx.IoCProvider.Resolve<IMvxMessenger>();
            }
        }


        public void ShowMenu()
        {
            NavigationService.Navigate<MenuViewModel>();
        }

        public void ShowMenu2()
        {
            NavigationService.Navigate<MenuViewModel2>();
        }

        /// <summary>
        /// Loaded
        /// </summary>
        public virtual bool Loaded
        {
            get { return _Loaded; }
            protected set { SetProperty(ref _Loaded, value); }
        }

        public IMvxNavigationService navigationService => _navigationService;
        public IMvxLog ViewModelLog => _log;

    }


    /// <summary>
    /// Base for screens that return a TResult to the caller. Unlike the other two classes it does
    /// not declare IBaseViewModel.
    /// </summary>
    public abstract class BaseViewModel<TParameter, TResult> : MvxNavigationViewModel<TParameter, TResult> where TParameter : class where TResult : class
    {
        protected bool _Loaded = false;
        protected readonly IMvxNavigationService _navigationService;
        protected readonly IMvxLog _log;

        public BaseViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) :
            base(logProvider, navigationService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _log = logProvider.GetLogFor<BaseViewModel>();
        }

        public override void Prepare(TParameter parameter)
        {
            base.Prepare();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }


        public IMvxLog ViewModelLog => _log;

        /// <summary>
        /// Loaded
        /// </summary>
        public virtual bool Loaded
        {
            get { return _Loaded; }
            protected set { SetProperty(ref _Loaded, value); }
        }

        public IMvxMessenger MvxMessenger
        {
            get {
                _log.Warn("MvxMessenger : " + this.GetType().ToString());
                return Mvx.IoCProvider.Resolve<IMvxMessenger>()
            ;
            }
        }

        /// <summary>
        /// Localized resource string
        /// </summary>
        public string this[string index] => Resources.ResourceManager.GetString(index);

        /// <summary>
        /// Localized resource string
        /// </summary>
        public string GetResourceString(string index)
        {
            return this[index];
        }

        public IMvxNavigationService navigationService => _navigationService;
    }
}
