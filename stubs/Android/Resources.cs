// Stand-in for Mono.Android's Android.Content.Res.Resources: ids and names come from the app's generated Resource
// class; strings, menus and preference screens are read from the app's resource files when they are copied beside it
// (Resources/values/strings.xml, Resources/menu/*.xml, Resources/xml/*.xml); without them a string is its name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android", AppNs = "http://schemas.android.com/apk/res-auto";
        static Dictionary<(string Kind, string Name), int> ids;
        static Dictionary<int, string> names;
        static Dictionary<string, string> strings;

        public virtual Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
        public virtual Configuration Configuration { get; } = new Configuration();

        public virtual string GetString(int id) => Strings.TryGetValue(Name(id) ?? "", out var text) ? text : Name(id) ?? throw new NotFoundException($"String resource ID #0x{id:x}");
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => GetString(id);
        public virtual Drawable GetDrawable(int id) => new Drawable { ResourceId = id };
        public virtual Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        public virtual Graphics.Color GetColor(int id) => Graphics.Color.Black;
        public virtual Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
        public virtual int GetIdentifier(string name, string defType, string defPackage) =>
            name != null && defType != null && Ids.TryGetValue((defType.ToLowerInvariant(), name), out var id) ? id : 0;
        public virtual string GetResourceEntryName(int resid) => Name(resid) ?? throw new NotFoundException($"Resource ID #0x{resid:x}");
        public Theme NewTheme() => new Theme();

        internal static string Name(int id) { _ = Ids; return names.TryGetValue(id, out var n) ? n : null; }

        // The app's Resource class (the nested classes of a class named Resource outside the framework's Android
        // namespace), read once it is loaded.
        static Dictionary<(string, string), int> Ids
        {
            get
            {
                if (ids != null) return ids;
                var found = new Dictionary<(string, string), int>();
                var byId = new Dictionary<int, string>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException) { continue; }
                    foreach (var t in types)
                        if (t.IsNested && t.DeclaringType.Name == "Resource" && t.DeclaringType.Namespace != "Android")
                            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                                if (f.GetValue(null) is int v) { found[(t.Name.ToLowerInvariant(), f.Name)] = v; byId[v] = f.Name; }
                }
                names = byId;
                return found.Count > 0 ? ids = found : found;
            }
        }

        // A resource file of the app (Resources/<folder>/<name of the id>.xml beside it), or null.
        internal static XDocument File(string folder, int id)
        {
            var name = Name(id);
            var path = name == null ? null : System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml");
            return path != null && System.IO.File.Exists(path) ? XDocument.Load(path) : null;
        }

        static Dictionary<string, string> Strings
        {
            get
            {
                if (strings != null) return strings;
                var found = new Dictionary<string, string>();
                var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
                if (System.IO.File.Exists(path))
                    foreach (var e in XDocument.Load(path).Root.Elements("string")) found[(string)e.Attribute("name")] = e.Value;
                return strings = found;
            }
        }

        // A value from a resource file: "@string/x" is the string, "@+id/x" or "@id/x" the id, other text itself.
        internal static string Text(string value) =>
            value != null && value.StartsWith("@string/") ? (Strings.TryGetValue(value.Substring(8), out var s) ? s : value.Substring(8)) : value;
        internal static int Id(string value)
        {
            if (value == null) return 0;
            var name = value.Substring(value.IndexOf('/') + 1);
            return Ids.TryGetValue(("id", name), out var id) ? id : 0;
        }

        public class Theme : Java.Lang.Object
        {
            // No theme attributes here: the value resolved is a plain grey.
            public bool ResolveAttribute(int resid, Util.TypedValue outValue, bool resolveRefs)
            {
                outValue.Data = unchecked((int)0xFF808080);
                return true;
            }
        }

        public class NotFoundException : Java.Lang.Exception { public NotFoundException(string message) : base(message) { } }
    }
}
