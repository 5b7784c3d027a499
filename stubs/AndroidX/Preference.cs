// Stand-in for Xamarin.AndroidX.Preference (AndroidX.Preference): a preference screen whose preferences are made on
// first ask by key (the preference XML is not read here), backed by the app's default shared preferences.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        static readonly SharedPreferences defaults = new SharedPreferences();
        /// <summary>
        /// The context is ignored here and every call returns the same single store kept for the
        /// process, whereas AndroidX opens the default preferences file of the context's package.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => defaults;
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context) { Context = context; }
        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;
        protected ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);
        // A change made as the user would: listeners may refuse it.
        protected bool CallChangeListener(Java.Lang.Object newValue)
        {
            var e = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange?.Invoke(this, e);
            return e.Handled;
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
    }

    public class PreferenceGroup : Preference
    {
        readonly List<Preference> preferences = new List<Preference>();
        public PreferenceGroup(Context context) : base(context) { }
        public bool AddPreference(Preference preference) { preferences.Add(preference); return true; }
        /// <summary>
        /// Only the group's own list is searched, so a preference inside a nested group is not
        /// found; AndroidX also searches nested groups and throws on a null key.
        /// </summary>
        public Preference FindPreference(string key) => preferences.Find(p => p.Key == key);
    }

    public class PreferenceCategory : PreferenceGroup { public PreferenceCategory(Context context) : base(context) { } }

    public class PreferenceScreen : PreferenceGroup { public PreferenceScreen(Context context) : base(context) { } }

    public class EditTextPreference : Preference
    {
        public EditTextPreference(Context context) : base(context) { }
        public string Text
        {
            get => SharedPreferences.GetString(Key, null);
            // Setting Text here runs the change listeners and does not store a refused value; in
            // AndroidX, setting the text stores it without asking the listeners, which are asked
            // only for a change made in the dialog.
            set { if (CallChangeListener(new Java.Lang.String(value))) SharedPreferences.Edit().PutString(Key, value).Apply(); }
        }
    }

    public class SwitchPreference : Preference
    {
        public SwitchPreference(Context context) : base(context) { }
        public bool Checked
        {
            get => SharedPreferences.GetBoolean(Key, false);
            // As with Text above, the listeners can refuse this write, while the AndroidX setter
            // stores the value without calling them.
            set { if (CallChangeListener(new Java.Lang.Boolean(value))) SharedPreferences.Edit().PutBoolean(Key, value).Apply(); }
        }
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        protected PreferenceFragmentCompat() { }
        protected PreferenceFragmentCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public PreferenceScreen PreferenceScreen { get; set; }
        // The preference XML files given, in order.
        public List<int> PreferenceResources { get; } = new List<int>();
        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);
        public void AddPreferencesFromResource(int preferencesResId) => Load(preferencesResId);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceScreen = new PreferenceScreen(Context);
            OnCreatePreferences(savedInstanceState, null);
        }

        /// <summary>
        /// An empty view group is returned; AndroidX inflates a list that shows the preference
        /// screen.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new ViewGroup(inflater.Context);

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        // The preferences of the screen's file (Resources/xml beside the app, when it is there), each of the kind its
        // element names; without it FindPreference finds nothing, as for a key the file lacks.
        void Load(int preferencesResId)
        {
            PreferenceResources.Add(preferencesResId);
            PreferenceScreen ??= new PreferenceScreen(Context);
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "xml", Context.Resources.GetResourceEntryName(preferencesResId) + ".xml");
            if (!System.IO.File.Exists(path)) return;
            System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            string Text(string value) => value == null || !value.StartsWith("@string/") ? value
                : Context.Resources.GetIdentifier(value.Substring(8), "string", null) is int id && id != 0 ? Context.Resources.GetString(id) : value.Substring(8);
            foreach (var element in System.Xml.Linq.XDocument.Load(path).Descendants())
            {
                var key = (string)element.Attribute(android + "key");
                if (key == null) continue;
                var kind = element.Name.LocalName.Substring(element.Name.LocalName.LastIndexOf('.') + 1);
                Preference preference = kind switch
                {
                    "PreferenceCategory" => new PreferenceCategory(Context),
                    "EditTextPreference" => new EditTextPreference(Context),
                    "SwitchPreference" or "SwitchPreferenceCompat" => new SwitchPreference(Context),
                    _ => new Preference(Context),
                };
                preference.Key = key;
                preference.Title = Text((string)element.Attribute(android + "title"));
                preference.Summary = Text((string)element.Attribute(android + "summary"));
                PreferenceScreen.AddPreference(preference);
            }
        }
    }
}
