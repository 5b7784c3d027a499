// Stand-in for Mono.Android's Android.App (activities, the application, dialogs, the manifest attributes): activities
// run on the stand-in host (Instrumentation) on the UI thread (the main Looper) with their lifecycle called in Android's
// order; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        internal readonly ViewLookup Views = new ViewLookup();
        Window window;
        MenuInflater menuInflater;

        public Activity() { }
        public Activity(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Intent Intent { get; set; } = new Intent();
        public virtual string Title { get; set; }
        // The layout given to SetContentView (0 before it is called, -1 for a view given directly).
        public int ContentLayoutId { get; private set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        // Where the host has brought the activity: 0 created, 1 started, 2 resumed (stopped is 0 again).
        internal int HostState;
        public Activity Parent => null;
        public Application Application => Application.Current;
        public override Context ApplicationContext => Application.Context;
        public Window Window => window ??= new Window(this);
        public virtual MenuInflater MenuInflater => menuInflater ??= new MenuInflater(this);
        public View CurrentFocus => Views.Focused;
        public FragmentManager FragmentManager { get; } = new FragmentManager();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPostResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { IsDestroyed = true; }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

        // The options menu as the last OnCreateOptionsMenu filled it (null before the activity is resumed).
        public IMenu OptionsMenu { get; protected set; }

        public virtual void InvalidateOptionsMenu()
        {
            var menu = new Menu(this);
            if (OnCreateOptionsMenu(menu)) OnPrepareOptionsMenu(menu);
            OptionsMenu = menu;
        }

        public virtual void SetContentView(int layoutResID) { ContentLayoutId = layoutResID; Views.Clear(); }
        public virtual void SetContentView(View view) { ContentLayoutId = -1; Views.Clear(); Views.Root = view; }

        // One instance per id for this activity, made on first ask (the layouts are not inflated here).
        public virtual T FindViewById<T>(int id) where T : View => Views.Find<T>(id, this);
        public virtual View FindViewById(int id) => Views.Find<View>(id, this);

        public virtual void SetTheme(int resid) { }

        public virtual void Finish() { if (!IsFinishing) { IsFinishing = true; Instrumentation.Instance.ExecFinish(this); } }
        public virtual void FinishAffinity() => Instrumentation.Instance.ExecFinishAffinity();

        public ActionMode StartActionMode(ActionMode.ICallback callback) => ActionMode.Start(this, callback);
        public ActionMode StartActionMode(ActionMode.ICallback callback, ActionModeType type) => ActionMode.Start(this, callback);

        internal void PerformResume() { OnResume(); OnPostResume(); InvalidateOptionsMenu(); }
    }

    // The process's application object; Application.Context is the app-wide context.
    public class Application : ContextWrapper
    {
        static Application current;

        public Application() { current ??= this; }
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : this() { }

        public static Context Context => Current;
        // The UI thread's context (the main looper's).
        public static System.Threading.SynchronizationContext SynchronizationContext => Looper.MainLooper.SynchronizationContext;
        internal static Application Current => current ??= new Application();
        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
    }

    // What Android's activity manager does for this process, and no more: an intent naming an activity type creates
    // that activity (parameterless constructor) and runs its lifecycle; the activity below it is paused and stopped,
    // and is resumed again when the one on top finishes. Intents for other apps are only remembered.
    public class Instrumentation : Java.Lang.Object
    {
        public static Instrumentation Instance { get; } = new Instrumentation();
        readonly List<Activity> stack = new List<Activity>();

        // Every intent started, in order (the ones without an activity type too).
        public List<Intent> StartedIntents { get; } = new List<Intent>();
        public IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToArray(); } }
        public Activity CurrentActivity { get { lock (stack) return stack.Count > 0 ? stack[stack.Count - 1] : null; } }

        public void CallApplicationOnCreate(Application app) => app.OnCreate();
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
        public void CallActivityOnStart(Activity activity) { activity.HostState = 1; activity.OnStart(); }
        public void CallActivityOnRestart(Activity activity) => activity.OnRestart();
        public void CallActivityOnResume(Activity activity) { activity.HostState = 2; activity.PerformResume(); }
        public void CallActivityOnPause(Activity activity) { activity.HostState = 1; activity.OnPause(); }
        public void CallActivityOnStop(Activity activity) { activity.HostState = 0; activity.OnStop(); }
        public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();
        public void CallActivityOnNewIntent(Activity activity, Intent intent) { activity.Intent = intent; activity.OnNewIntent(intent); }

        public Activity NewActivity(Type type, Intent intent)
        {
            var activity = (Activity)System.Activator.CreateInstance(type);
            activity.Intent = intent;
            return activity;
        }

        internal void ExecStartActivity(Intent intent)
        {
            // Activities are created and run on the UI thread; a start from another thread is queued there.
            if (!Looper.MainLooper.IsCurrentThread)
            {
                new Handler().Post(() => ExecStartActivity(intent));
                return;
            }
            lock (StartedIntents) StartedIntents.Add(intent);
            if (intent?.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component)) return;
            var top = CurrentActivity;
            if (top != null && top.GetType() == intent.Component && (intent.Flags & ActivityFlags.SingleTop) != 0)
            {
                CallActivityOnNewIntent(top, intent);
                return;
            }
            var activity = NewActivity(intent.Component, intent);
            if (top != null && top.HostState == 2) CallActivityOnPause(top);
            lock (stack) stack.Add(activity);
            CallActivityOnCreate(activity, null);
            if (activity.IsFinishing) return;
            CallActivityOnStart(activity);
            // An activity that started another one from its OnCreate stays below it, stopped.
            if (CurrentActivity == activity) CallActivityOnResume(activity); else CallActivityOnStop(activity);
            if (top != null && !top.IsFinishing && top.HostState == 1) CallActivityOnStop(top);
        }

        internal void ExecFinish(Activity activity)
        {
            bool wasTop = activity == CurrentActivity;
            if (activity.HostState == 2) CallActivityOnPause(activity);
            lock (stack) stack.Remove(activity);
            var below = wasTop ? CurrentActivity : null;
            if (below != null && below.HostState < 2)
            {
                if (below.HostState == 0) { CallActivityOnRestart(below); CallActivityOnStart(below); }
                CallActivityOnResume(below);
            }
            if (activity.HostState == 1) CallActivityOnStop(activity);
            CallActivityOnDestroy(activity);
        }

        internal void ExecFinishAffinity()
        {
            foreach (var activity in Activities) activity.Finish();
        }
    }

    // The deprecated platform fragment manager: holds the platform fragments added to it (by id).
    public class FragmentManager : Java.Lang.Object
    {
        readonly Dictionary<int, Fragment> fragments = new Dictionary<int, Fragment>();
        public Fragment FindFragmentById(int id) => fragments.TryGetValue(id, out var f) ? f : null;
        public void Add(int id, Fragment fragment) => fragments[id] = fragment;
    }

    public class Fragment : Java.Lang.Object { }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        public void SetTitle(string title) => Title = title;
        public void SetTitle(int titleId) => Title = Context?.GetString(titleId);
        public virtual void Show() => IsShowing = true;
        public virtual void Dismiss() => IsShowing = false;
        public Window Window => null;
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public bool IsDeviceSecure => false;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string ParentActivity { get; set; }
    }
}

namespace Android.App.Admin
{
    public enum EncryptionStatus { Unsupported = 0, Inactive = 1, Activating = 2, Active = 3, ActiveDefaultKey = 4, ActivePerUser = 5 }

    public class DevicePolicyManager : Java.Lang.Object
    {
        public EncryptionStatus StorageEncryptionStatus => EncryptionStatus.Inactive;
    }
}
