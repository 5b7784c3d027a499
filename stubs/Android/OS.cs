// Stand-in for Mono.Android's Android.OS: Bundle is a real dictionary; the main Looper is the app's one UI thread, which
// runs what is posted to it in order under its SynchronizationContext (an exception there ends the process, as on a
// device); Handler posts to it; Environment answers plainly.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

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
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly System.Threading.Thread thread;

        Looper()
        {
            SynchronizationContext = new LooperSynchronizationContext(this);
            // The main looper runs on a new background thread named main, not on the process's
            // first thread as on Android, and the process does not wait for it.
            thread = new System.Threading.Thread(() =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
                foreach (var action in queue.GetConsumingEnumerable())
                    action();
            }) { Name = "main", IsBackground = true };
            thread.Start();
        }

        public static Looper MainLooper => main;
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;
        internal System.Threading.SynchronizationContext SynchronizationContext { get; }
        internal void Post(Action action) => queue.Add(action);
    }

    // The UI thread's context: Post queues on the main looper; Send runs there and waits (inline on the UI thread itself).
    sealed class LooperSynchronizationContext : System.Threading.SynchronizationContext
    {
        readonly Looper looper;
        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
        public override System.Threading.SynchronizationContext CreateCopy() => this;
        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                looper.Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Posts always go to the main looper here, unlike Android, where a Handler made without a
        /// looper uses the creating thread's looper.
        /// </summary>
        public bool Post(Action action) { Looper.MainLooper.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ => Post(action)); return true; }
    }

    // The device's shared storage is a folder of the user's data folder.
    public static class Environment
    {
        public const string DirectoryDownloads = "Download", DirectoryPictures = "Pictures", DirectoryDocuments = "Documents";
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "sdcard"));
    }
}
