// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.Lang.Reflect, Java.IO, Java.Util, Java.Interop):
// plain .NET objects; Java reflection finds nothing.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; private set; }
        /// <summary>
        /// Name and SimpleName give the .NET type's names in this stub, unlike Java, where they are
        /// the Java class names.
        /// </summary>
        public Class Class => new Class(GetType());
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string value) => new String(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();
        public static explicit operator int(Object value) => ((Integer)value).IntValue();
        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean(true);
        public static readonly Boolean False = new Boolean(false);
        public static Class Type { get; } = new Class(typeof(bool));
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public static Boolean ValueOf(bool value) => value ? True : False;
        public bool BooleanValue() => value;
        public override string ToString() => value ? "true" : "false";
    }

    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public int IntValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Class : Object
    {
        readonly System.Type type;
        public Class(System.Type type) { this.type = type; }
        public string Name => type.FullName;
        public string SimpleName => type.Name;
        // No Java class behind a stand-in object: the hidden methods and fields Java code asks for are not there.
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => throw new NoSuchMethodException(name);
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => throw new NoSuchMethodException(name);
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchFieldException(name);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception cause) : base(message, cause) { }
        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class NoSuchMethodException : Exception { public NoSuchMethodException(string message) : base(message) { } }
    public class NoSuchFieldException : Exception { public NoSuchFieldException(string message) : base(message) { } }

    public interface IRunnable { void Run(); }

    public class Thread : Object
    {
        readonly Action action;
        public Thread(Action action) { this.action = action; }
        public Thread(IRunnable runnable) { action = runnable.Run; }
        /// <summary>
        /// The thread is a background thread here, so it does not keep the process alive, unlike a
        /// Java thread started from the main thread.
        /// </summary>
        public void Start() => new System.Threading.Thread(() => action()) { IsBackground = true }.Start();
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        /// <summary>
        /// Invoke calls nothing and returns null in this stub; Field.Get and Set below likewise do
        /// nothing.
        /// </summary>
        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args) => null;
    }

    public class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public Java.Lang.Object Get(Java.Lang.Object receiver) => null;
        public void Set(Java.Lang.Object receiver, Java.Lang.Object value) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        /// <summary>
        /// Path.Combine drops the parent when the child is rooted ("/a" and "/b" give "/b"), unlike
        /// Java, which joins them as "/a/b".
        /// </summary>
        public File(File parent, string child) { AbsolutePath = System.IO.Path.Combine(parent.AbsolutePath, child); }
        public File(string parent, string child) { AbsolutePath = System.IO.Path.Combine(parent, child); }
        /// <summary>
        /// The path is kept as given, unlike Java's getAbsolutePath, which resolves a relative path
        /// against the working directory.
        /// </summary>
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Util
{
    public enum CalendarField { Year = 1, Month = 2, WeekOfYear = 3, Date = 5, DayOfMonth = 5, DayOfYear = 6, DayOfWeek = 7, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14 }

    // A Gregorian calendar over DateTime (months counted from 0, as Java does).
    public class Calendar : Java.Lang.Object
    {
        DateTime value = DateTime.Now;
        public static Calendar Instance => new Calendar();
        public long TimeInMillis
        {
            get => (long)(value.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
            set => this.value = DateTime.UnixEpoch.AddMilliseconds(value).ToLocalTime();
        }
        /// <summary>
        /// Fields without a case, such as WeekOfYear, give 0 here, unlike Java, which computes
        /// them.
        /// </summary>
        public int Get(CalendarField field) => field switch
        {
            CalendarField.Year => value.Year,
            CalendarField.Month => value.Month - 1,
            CalendarField.DayOfMonth => value.Day,
            CalendarField.DayOfYear => value.DayOfYear,
            CalendarField.DayOfWeek => (int)value.DayOfWeek + 1,
            CalendarField.HourOfDay => value.Hour,
            CalendarField.Minute => value.Minute,
            CalendarField.Second => value.Second,
            CalendarField.Millisecond => value.Millisecond,
            _ => 0,
        };
        /// <summary>
        /// Out-of-range values throw ArgumentOutOfRangeException here, unlike Java's lenient
        /// Calendar, where month 12 becomes January of the next year. Milliseconds are also reset
        /// to 0.
        /// </summary>
        public void Set(int year, int month, int day, int hourOfDay, int minute, int second) => value = new DateTime(year, month + 1, day, hourOfDay, minute, second);
        public void Set(int year, int month, int day) => value = new DateTime(year, month + 1, day, value.Hour, value.Minute, value.Second);
        public void Set(CalendarField field, int v)
        {
            switch (field)
            {
                case CalendarField.Year: value = value.AddYears(v - value.Year); break;
                case CalendarField.Month: value = value.AddMonths(v + 1 - value.Month); break;
                case CalendarField.DayOfMonth: value = value.AddDays(v - value.Day); break;
                case CalendarField.HourOfDay: value = value.AddHours(v - value.Hour); break;
                case CalendarField.Minute: value = value.AddMinutes(v - value.Minute); break;
                case CalendarField.Second: value = value.AddSeconds(v - value.Second); break;
                case CalendarField.Millisecond: value = value.AddMilliseconds(v - value.Millisecond); break;
            }
        }
        /// <summary>
        /// Second and Millisecond are ignored here, unlike Java, which adds them.
        /// </summary>
        public void Add(CalendarField field, int amount)
        {
            switch (field)
            {
                case CalendarField.Year: value = value.AddYears(amount); break;
                case CalendarField.Month: value = value.AddMonths(amount); break;
                case CalendarField.DayOfMonth: case CalendarField.DayOfYear: case CalendarField.DayOfWeek: value = value.AddDays(amount); break;
                case CalendarField.WeekOfYear: value = value.AddDays(7 * amount); break;
                case CalendarField.HourOfDay: value = value.AddHours(amount); break;
                case CalendarField.Minute: value = value.AddMinutes(amount); break;
            }
        }
    }
}

namespace Java.Interop
{
    // Stand-in for Mono.Android.Export's [Export]: marks a method Java would call by name; nothing calls it here.
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }
}
