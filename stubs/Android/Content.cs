// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: a context that hands out
// plain system services, intents with extras, broadcasts delivered in-process to registered receivers, shared
// preferences kept in the Xam.Plugins.Settings store, and the configuration of a phone held upright (Resources are in
// Resources.cs).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity", DevicePolicyService = "device_policy", InputMethodService = "input_method",
            KeyguardService = "keyguard", LocationService = "location", TelephonyService = "phone", WifiService = "wifi",
            LayoutInflaterService = "layout_inflater";

        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        static Resources resources;

        public virtual Context ApplicationContext => Application.Context;
        public virtual Resources Resources => resources ??= new Resources();
        public virtual Resources.Theme Theme => Resources.NewTheme();
        public virtual PackageManager PackageManager => PackageManager.Instance;
        /// <summary>
        /// Always this one fixed package name, unlike Android, which gives the name the running
        /// app's manifest declares.
        /// </summary>
        public virtual string PackageName => "com.elterel.buildary_online";
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// The services are kept in one table for the whole process and shared by all contexts, so
        /// the layout inflater keeps the context that first asked for it, unlike Android, which
        /// gives each context its own inflater.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                    services[name] = service = name switch
                    {
                        ConnectivityService => new Net.ConnectivityManager(),
                        DevicePolicyService => new App.Admin.DevicePolicyManager(),
                        InputMethodService => new Views.InputMethods.InputMethodManager(),
                        KeyguardService => new KeyguardManager(),
                        LocationService => new Locations.LocationManager(),
                        TelephonyService => new Telephony.TelephonyManager(),
                        WifiService => new Net.Wifi.WifiManager(),
                        LayoutInflaterService => new Views.LayoutInflater(this),
                        _ => null,
                    };
                return service;
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        // Starts the activity an intent names by type on the stand-in host (Instrumentation); other intents
        // (a browser, a document viewer, another app) have nothing to start here and are only logged.
        public virtual void StartActivity(Intent intent) => Instrumentation.Instance.ExecStartActivity(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>
        /// Always returns null, unlike Android, which returns a sticky broadcast that matches the
        /// filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter, this));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // A receiver that was never registered is silently ignored here, unlike Android, which
            // throws IllegalArgumentException.
            lock (receivers) receivers.RemoveAll(r => r.Receiver == receiver);
        }

        // Delivered at once, in-process, to the receivers registered for the intent's action.
        public virtual void SendBroadcast(Intent intent)
        {
            (BroadcastReceiver Receiver, IntentFilter Filter, Context Context)[] matching;
            lock (receivers) matching = receivers.FindAll(r => r.Filter.Actions.Contains(intent.Action)).ToArray();
            foreach (var r in matching) r.Receiver.OnReceive(r.Context, intent);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; protected set; }
    }

    public class ContentResolver : Java.Lang.Object { }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, GrantPersistableUriPermission = 0x40, GrantPrefixUriPermission = 0x80,
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x4000000, NewDocument = 0x80000, ClearTask = 0x8000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionMain = "android.intent.action.MAIN",
            ActionSend = "android.intent.action.SEND", CategoryDefault = "android.intent.category.DEFAULT",
            CategoryLauncher = "android.intent.category.LAUNCHER", ExtraStream = "android.intent.extra.STREAM";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The package context is ignored; only the type is kept.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        // The activity class the intent starts (Android's component name).
        public Type Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetDataAndType(Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Intent Put(string name, object value) { (Extras ??= new Bundle()).Put(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);
        public int GetIntExtra(string name, int defaultValue) => Extras?.GetInt(name, defaultValue) ?? defaultValue;
        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.FullName} dat={Data} typ={Type} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        internal List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    // The app's default preferences, kept where Xam.Plugins.Settings keeps them (CrossSettings.Current, a file of the app's
    // data folder), as on a device; listeners are told of each value that changes.
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static Plugin.Settings.Abstractions.ISettings Store => Plugin.Settings.CrossSettings.Current;
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();
        /// <summary>
        /// Each Put writes to the store at once and tells listeners at once, unlike Android, where
        /// an editor's changes are held until Commit or Apply and listeners are told then.
        /// </summary>
        ISharedPreferencesEditor Put(string key, bool changed, Func<bool> write)
        {
            write();
            if (changed)
                foreach (var l in listeners.ToArray()) l.OnSharedPreferenceChanged(this, key);
            return this;
        }
        public string GetString(string key, string defValue) => Store.GetValueOrDefault(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Store.GetValueOrDefault(key, defValue);
        public int GetInt(string key, int defValue) => Store.GetValueOrDefault(key, defValue);
        /// <summary>
        /// Returns this same object rather than a new editor.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => listeners.Add(listener);
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => listeners.Remove(listener);
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, GetString(key, null) != value, () => Store.AddOrUpdateValue(key, value));
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, GetBoolean(key, !value) != value, () => Store.AddOrUpdateValue(key, value));
        public bool Commit() => true;
        public void Apply() { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, FullSensor = 10 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    // Knows only this app: its version is the entry assembly's version; other apps are not installed.
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// Any package name gets an answer built from the entry assembly's version, unlike Android,
        /// which throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var version = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(PackageManager).Assembly).GetName().Version ?? new Version(1, 0);
            // For example, version 2.3.-1.-1 gives the name "2.3.0" and version code 1.
            return new PackageInfo { PackageName = packageName, VersionName = $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}", VersionCode = Math.Max(version.Revision, 1) };
        }
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);
        public virtual Intent GetLaunchIntentForPackage(string packageName) => null;
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

}
