// Stand-in for Xamarin.AndroidX.AppCompat (AndroidX.AppCompat.App, .Widget, .View.Menu, .Content.Res): the activity
// always has an action bar (the toolbar given to SetSupportActionBar, or its own), the search view raises its query
// events when its query is set, and menu items' action views are search views (the only kind the app's menus name).
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.DrawerLayout.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        static AppCompatActivity() { MenuItem.ActionViewFactory ??= (context, item) => new AndroidX.AppCompat.Widget.SearchView(context); }
        ActionBar supportActionBar;

        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Never null here, since a bar is made on first use; AppCompat gives null when the theme
        /// has no action bar and no toolbar was set.
        /// </summary>
        public ActionBar SupportActionBar => supportActionBar ??= new ActionBar(null);
        public virtual void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => supportActionBar = new ActionBar(toolbar);
        protected override IMenu NewOptionsMenu() => new AndroidX.AppCompat.View.Menu.MenuBuilder(this);
    }

    // The bar over the activity: holds its title and Up settings (on its toolbar, when it has one).
    public class ActionBar : Java.Lang.Object
    {
        readonly AndroidX.AppCompat.Widget.Toolbar toolbar;
        string title;
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { this.toolbar = toolbar; }
        public string Title { get => toolbar?.Title ?? title; set { if (toolbar != null) toolbar.Title = value; else title = value; } }
        public bool IsShowing { get; private set; } = true;
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool HomeButtonEnabled { get; private set; }
        public int HomeAsUpIndicator { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = resId;
        public void SetHomeAsUpIndicator(Drawable indicator) => HomeAsUpIndicator = indicator?.ResourceId ?? 0;
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
    }

    public static class AppCompatDelegate
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    // The drawer's hamburger icon: follows the drawer's state (it is the drawer's listener).
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        readonly AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout;
        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        { this.drawerLayout = drawerLayout; }
        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        { this.drawerLayout = drawerLayout; }
        public bool DrawerIndicatorEnabled { get; set; } = true;
        public bool IsOpen { get; private set; }
        public void SyncState() => IsOpen = drawerLayout?.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start) ?? false;
        public void OnConfigurationChanged(Configuration newConfig) => SyncState();
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item?.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled || drawerLayout == null) return false;
            if (drawerLayout.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) drawerLayout.CloseDrawer(AndroidX.Core.View.GravityCompat.Start);
            else drawerLayout.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
            return true;
        }
        public virtual void OnDrawerOpened(Android.Views.View drawerView) => IsOpen = true;
        public virtual void OnDrawerClosed(Android.Views.View drawerView) => IsOpen = false;
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Title { get; set; }
        public IMenu Menu => menu ??= new AndroidX.AppCompat.View.Menu.MenuBuilder(Context);
        IMenu menu;
    }

    // No keyboard: the query changes when code (or a test) sets it, raising QueryTextChange, and QueryTextSubmit
    // when submitted.
    public class SearchView : ViewGroup
    {
        string query = "";
        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public string Query => query;
        /// <summary>
        /// Only a flag here; setting it on Android collapses or expands the view.
        /// </summary>
        public bool Iconified { get; set; } = true;
        public void SetQuery(string query, bool submit)
        {
            var text = query ?? "";
            if (text != this.query) { this.query = text; QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, text)); }
            // Submitting raises QueryTextSubmit even for an empty or blank query in this stub;
            // Android's SearchView submits only a query with non-blank text.
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, text));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    // AppCompat's menu: the one that can show icons in the overflow list.
    public class MenuBuilder : Android.Views.Menu
    {
        public MenuBuilder(Context context) : base(context) { }
        public bool OptionalIconsVisible { get; private set; }
        public void SetOptionalIconsVisible(bool visible) => OptionalIconsVisible = visible;
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        public static Drawable GetDrawable(Context context, int resId) => context.Resources.GetDrawable(resId);
    }
}
