// Stand-in for Mono.Android's Android.OS: Bundle is a real dictionary, Handler.Post runs the action at once on the
// caller's thread (the stand-in host has one UI thread: the caller), Environment answers plainly.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void Put(string key, object value) => values[key] = value;
        T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public int Size() => values.Count;
        public bool IsEmpty => values.Count == 0;
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public void PutString(string key, string value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
    }

    public sealed class Bundle : BaseBundle
    {
        public Bundle() { }
    }

    public sealed class PersistableBundle : BaseBundle { }

    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper main = new Looper();
        public static Looper MainLooper => main;
        public static Looper MyLooper() => main;
        public static void Prepare() { }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { action(); return true; }
        public bool Post(Java.Lang.IRunnable r) { r.Run(); return true; }
        public bool PostDelayed(Action action, long delayMillis) { System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ => action()); return true; }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);
    }

    // The device's shared storage is a folder of the user's data folder.
    public static class Environment
    {
        public const string DirectoryDownloads = "Download", DirectoryPictures = "Pictures", DirectoryDocuments = "Documents";
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "sdcard"));
    }
}
