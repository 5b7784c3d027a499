// Stand-in for MvvmCross 7 Android views (MvvmCross.Platforms.Android.Views.*; not served): MvxActivity and
// MvxFragment/MvxDialogFragment/MvxPreferenceFragment (and their typed twins) holding a binding context whose data
// context is the view model; setting ViewModel calls OnViewModelSet; the view lifecycle drives the view model's
// (OnCreate → ViewCreated, OnStart → ViewAppearing, OnResume → ViewAppeared, OnPause → ViewDisappearing, OnStop →
// ViewDisappeared, OnDestroy → ViewDestroy). A view with no view model yet takes the one its presenter handed over
// for it, else a new one of its view-model type loaded through IMvxViewModelLoader.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    /// <summary>Marks the view model a view is for, where its ViewModel property or its name does not tell.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MvxViewForAttribute : Attribute
    {
        public MvxViewForAttribute(Type viewModel) { ViewModel = viewModel; }
        public Type ViewModel { get; }
    }

    public abstract class MvxActivity : AndroidX.AppCompat.App.AppCompatActivity, IMvxAndroidView
    {
        protected View _view;

        protected MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, null);
        }

        protected MvxActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = new MvxAndroidBindingContext(this, null);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }

        public override void SetContentView(int layoutResId)
        {
            _view = this.BindingInflate(layoutResId, null);
            SetContentView(_view);
        }

        /// <summary>
        /// This stub runs no setup, and the view model comes from ViewModelFor. MvvmCross's
        /// activity first makes sure setup has run, then loads the view model from the request
        /// carried by its intent.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            if (ViewModel == null && MvxAndroidViewPresenter.ViewModelFor(this) is IMvxViewModel viewModel)
                ViewModel = viewModel;
            base.OnCreate(bundle);
            ViewModel?.ViewCreated();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            ViewModel?.ViewDisappeared();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy(IsFinishing);
            MvxAndroidViewPresenter.ViewDestroyed(this);
            BindingContext?.ClearAllBindings();
        }
    }

    public abstract class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        protected MvxActivity() { }

        protected MvxActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>
    /// The launcher activity: OnCreate runs the setup (MvxAndroidSetupSingleton), then shows the given layout; OnResume
    /// starts the app start the application registered (RegisterAppStart), waiting for its first navigation, and,
    /// as the splash has NoHistory, finishes itself after it.
    /// </summary>
    public abstract class MvxSplashScreenActivity : MvxActivity, MvvmCross.Core.IMvxSetupMonitor
    {
        protected const int NoContent = 0;
        readonly int _resourceId;
        Bundle _bundle;
        bool _isResumed;

        protected MvxSplashScreenActivity(int resourceId = NoContent)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            _bundle = bundle;
            var setup = Core.MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext);
            setup.InitializeAndMonitor(this);
            base.OnCreate(bundle);
            if (_resourceId != NoContent)
                SetContentView(_resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _isResumed = true;
            var setup = Core.MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext);
            setup.InitializeAndMonitor(this);
        }

        protected override void OnPause()
        {
            _isResumed = false;
            base.OnPause();
        }

        public virtual async System.Threading.Tasks.Task InitializationComplete()
        {
            if (!_isResumed)
                return;
            await RunAppStartAsync(_bundle);
        }

        protected virtual async System.Threading.Tasks.Task RunAppStartAsync(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart startup) && !startup.IsStarted)
                await startup.StartAsync(GetAppStartHint(bundle));
            // Android itself finishes a NoHistory activity once the user leaves it, and
            // MvvmCross's splash leaves that to Android. Here the splash finishes itself after the
            // app start.
            if (!IsFinishing && Attribute.GetCustomAttribute(GetType(), typeof(global::Android.App.ActivityAttribute)) is global::Android.App.ActivityAttribute activity
                && activity.NoHistory)
                Finish();
        }

        protected virtual object GetAppStartHint(object hint = null) => hint;
    }
}

namespace MvvmCross.Platforms.Android.Views.AppCompat
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public ActionBarDrawerEventArgs(View drawerView) { DrawerView = drawerView; }
        public View DrawerView { get; }
    }

    public class MvxActionBarDrawerToggle : AndroidX.AppCompat.App.ActionBarDrawerToggle
    {
        public MvxActionBarDrawerToggle(global::Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout,
            AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes) { }

        public MvxActionBarDrawerToggle(global::Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout,
            int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes) { }

        public event EventHandler<ActionBarDrawerEventArgs> DrawerOpened;
        public event EventHandler<ActionBarDrawerEventArgs> DrawerClosed;

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs(drawerView));
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs(drawerView));
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments.EventSource
{
    /// <summary>
    /// This stub raises no lifecycle events. MvvmCross's event-source fragments raise an event on
    /// each lifecycle call, and its binding adapters listen to those events.
    /// </summary>
    public class MvxEventSourceFragment : AndroidX.Fragment.App.Fragment
    {
        public MvxEventSourceFragment() { }
        protected MvxEventSourceFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class MvxEventSourceDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        public MvxEventSourceDialogFragment() { }
        protected MvxEventSourceDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class MvxEventSourcePreferenceFragment : AndroidX.Preference.PreferenceFragmentCompat
    {
        protected MvxEventSourcePreferenceFragment() { }
        protected MvxEventSourcePreferenceFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    using MvvmCross.Platforms.Android.Views.Fragments.EventSource;

    public interface IMvxFragmentView : IMvxAndroidView
    {
    }

    /// <summary>The fragments' shared part: binding context, data context, and the view-model lifecycle from the fragment's.</summary>
    static class MvxFragmentLifecycle
    {
        public static IMvxBindingContext NewBindingContext() => new MvxAndroidBindingContext(null, null);

        public static void Created(IMvxFragmentView view, AndroidX.Fragment.App.Fragment fragment)
        {
            if (view.BindingContext is IMvxAndroidBindingContext context) context.Context = fragment.Activity;
            if (view.ViewModel == null && MvxAndroidViewPresenter.ViewModelFor(fragment) is IMvxViewModel viewModel)
                view.ViewModel = viewModel;
            view.ViewModel?.ViewCreated();
        }

        public static void Destroyed(IMvxFragmentView view, AndroidX.Fragment.App.Fragment fragment)
        {
            view.ViewModel?.ViewDestroy(fragment.IsRemoving || fragment.Activity?.IsFinishing == true);
            MvxAndroidViewPresenter.ViewDestroyed(fragment);
        }
    }

    public class MvxFragment : MvxEventSourceFragment, IMvxFragmentView
    {
        object _dataContext;

        public MvxFragment()
        {
            BindingContext = MvxFragmentLifecycle.NewBindingContext();
        }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = MvxFragmentLifecycle.NewBindingContext();
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                if (BindingContext != null) BindingContext.DataContext = value;
            }
        }

        public virtual IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxFragmentLifecycle.Created(this, this);
        }

        public override void OnStart() { base.OnStart(); ViewModel?.ViewAppearing(); }
        public override void OnResume() { base.OnResume(); ViewModel?.ViewAppeared(); }
        public override void OnPause() { ViewModel?.ViewDisappearing(); base.OnPause(); }
        public override void OnStop() { base.OnStop(); ViewModel?.ViewDisappeared(); }
        public override void OnDestroy() { base.OnDestroy(); MvxFragmentLifecycle.Destroyed(this, this); }
    }

    public abstract class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        protected MvxFragment() { }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxDialogFragment : MvxEventSourceDialogFragment, IMvxFragmentView
    {
        object _dataContext;

        public MvxDialogFragment()
        {
            BindingContext = MvxFragmentLifecycle.NewBindingContext();
        }

        protected MvxDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = MvxFragmentLifecycle.NewBindingContext();
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                if (BindingContext != null) BindingContext.DataContext = value;
            }
        }

        public virtual IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxFragmentLifecycle.Created(this, this);
        }

        public override void OnStart() { base.OnStart(); ViewModel?.ViewAppearing(); }
        public override void OnResume() { base.OnResume(); ViewModel?.ViewAppeared(); }
        public override void OnPause() { ViewModel?.ViewDisappearing(); base.OnPause(); }
        public override void OnStop() { base.OnStop(); ViewModel?.ViewDisappeared(); }
        public override void OnDestroy() { base.OnDestroy(); MvxFragmentLifecycle.Destroyed(this, this); }
    }

    public abstract class MvxDialogFragment<TViewModel> : MvxDialogFragment where TViewModel : class, IMvxViewModel
    {
        protected MvxDialogFragment() { }

        protected MvxDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public abstract class MvxPreferenceFragment : MvxEventSourcePreferenceFragment, IMvxFragmentView
    {
        object _dataContext;

        protected MvxPreferenceFragment()
        {
            BindingContext = MvxFragmentLifecycle.NewBindingContext();
        }

        protected MvxPreferenceFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = MvxFragmentLifecycle.NewBindingContext();
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                if (BindingContext != null) BindingContext.DataContext = value;
            }
        }

        public virtual IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MvxFragmentLifecycle.Created(this, this);
        }

        public override void OnStart() { base.OnStart(); ViewModel?.ViewAppearing(); }
        public override void OnResume() { base.OnResume(); ViewModel?.ViewAppeared(); }
        public override void OnPause() { ViewModel?.ViewDisappearing(); base.OnPause(); }
        public override void OnStop() { base.OnStop(); ViewModel?.ViewDisappeared(); }
        public override void OnDestroy() { base.OnDestroy(); MvxFragmentLifecycle.Destroyed(this, this); }
    }

    public abstract class MvxPreferenceFragment<TViewModel> : MvxPreferenceFragment where TViewModel : class, IMvxViewModel
    {
        protected MvxPreferenceFragment() { }

        protected MvxPreferenceFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}
