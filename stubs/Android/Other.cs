// Stand-in for the smaller parts of Mono.Android that 003 calls: Android.Util, Android.Text, Android.Net, Android.Webkit,
// Android.Provider, Android.Locations, Android.Telephony and the framework's own Android.Resource ids. Plain: a phone
// with default metrics, Wi-Fi on, GPS off, no browser.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android
{
    // Framework resource ids (android.R): the values Android gives them.
    public sealed class Resource
    {
        public sealed class Id { public const int Home = 16908332, Content = 16908290, Text1 = 16908308, List = 16908298; }
        public sealed class Drawable { public const int IcMenuCloseClearCancel = 17301560, IcDialogAlert = 17301543, IcMenuSearch = 17301583; }
        public sealed class Layout { public const int SimpleListItem1 = 17367043; }
    }

}

namespace Android.Util
{
    public interface IAttributeSet : Runtime.IJavaObject { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data;
        public int ResourceId;
        public int Type;
    }

    // Android's log goes to the standard error stream.
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        static int Write(string level, string tag, string msg) { Console.Error.WriteLine($"{level}/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string text) { this.text = text ?? ""; }
        public override string ToString() => text;
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    public static class Html
    {
        // The text of the markup, tags dropped and line breaks kept (no styling here).
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);
        /// <summary>
        /// The flags are ignored here, whereas Android puts two line breaks between block elements
        /// in legacy mode and one in compact mode.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? "", @"<\s*(br|/p|/div)\s*/?>", "\n", RegexOptions.IgnoreCase);
            return new SpannedString(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
        }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90,
        TextFlagMultiLine = 0x20000, NumberFlagDecimal = 0x2000, NumberFlagSigned = 0x1000,
    }

    public interface IInputFilter : Runtime.IJavaObject { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        public sealed class TruncateAt : Java.Lang.Object
        {
            TruncateAt() { }
            public static readonly TruncateAt End = new TruncateAt(), Middle = new TruncateAt(), Start = new TruncateAt(), Marquee = new TruncateAt();
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string editable) { Editable = editable; }
        public string Editable { get; }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public abstract string Scheme { get; }
        public abstract string Path { get; }

        sealed class StringUri : Uri
        {
            readonly string value;
            public StringUri(string value) { this.value = value; }
            /// <summary>
            /// The scheme is everything before the first colon, even when a slash comes first,
            /// unlike Android, which finds no scheme in "a/b:c".
            /// </summary>
            public override string Scheme => value.Contains(":") ? value.Substring(0, value.IndexOf(':')) : null;
            /// <summary>
            /// AbsolutePath keeps percent-escapes such as %20, unlike Android's Path, which decodes
            /// them. A string that is not an absolute URI is returned whole.
            /// </summary>
            public override string Path => System.Uri.TryCreate(value, UriKind.Absolute, out var u) ? u.AbsolutePath : value;
            public override string ToString() => value;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public bool IsWifiEnabled { get; private set; } = true;
        /// <summary>
        /// The flag always changes here, unlike Android 10 and later, where apps targeting those
        /// versions get false and Wi-Fi stays as it was.
        /// </summary>
        public bool SetWifiEnabled(bool enabled) { IsWifiEnabled = enabled; return true; }
    }
}

namespace Android.Webkit
{
    // A few common types; an unknown extension has none (null), as on Android.
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif",
            ["txt"] = "text/plain", ["html"] = "text/html", ["xml"] = "text/xml", ["zip"] = "application/zip",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        };
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out var t) ? t : null;
        public static string GetFileExtensionFromUrl(string url)
        {
            var path = (url ?? "").Split('?', '#')[0];
            var dot = path.LastIndexOf('.');
            // Any file name gives its extension here, unlike Android, which returns "" when the
            // name has characters such as spaces.
            return dot >= 0 && dot > path.LastIndexOf('/') ? path.Substring(dot + 1) : "";
        }
    }

    // Shows nothing: remembers the address it was asked to load.
    public class WebView : Views.View
    {
        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public void LoadUrl(string url) => Url = url;
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS", ActionSettings = "android.settings.SETTINGS";

        public sealed class Secure
        {
            public const string AndroidId = "android_id";
            static readonly string androidId = Guid.NewGuid().ToString("N").Substring(0, 16);
            // The device id is made once per process run.
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? androidId : null;
        }
    }
}

namespace Android.Locations
{
    // No GPS receiver here: every provider is off.
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";
        public bool IsProviderEnabled(string provider) => false;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
    }
}

// Namespaces that 003 imports without calling into them: one type each, so the imports resolve.
namespace Android.Media { public class ExifInterface : Java.Lang.Object { } }
namespace Android.Hardware { public class SensorManager : Java.Lang.Object { } }
namespace Android.Icu.Text { public class SimpleDateFormat : Java.Lang.Object { } }
