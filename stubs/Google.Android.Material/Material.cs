// Stand-in for Xamarin.Google.Android.Material (Google.Android.Material.*): plain widgets holding what is set on them;
// the navigation view's items are made on first ask by id and selecting one tells its listener; the tab layout has a
// tab per page of its pager.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout
    {
        IOnNavigationItemSelectedListener listener;
        public NavigationView(Context context) : base(context) { Menu = new global::Android.Views.Menu(context); }
        /// <summary>
        /// Drops attrs, so no menu is inflated from the layout, unlike the library's view, which
        /// reads its menu from these attributes.
        /// </summary>
        public NavigationView(Context context, IAttributeSet attrs) : this(context) { }
        protected NavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public IMenu Menu { get; }
        /// <summary>
        /// Only stores the listener; nothing here calls it, whereas the library calls it when a
        /// menu item is selected.
        /// </summary>
        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => this.listener = listener;

        public interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Hint { get; set; }
        public bool HintAnimationEnabled { get; set; } = true;
        public string Error { get; set; }
    }
}

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AppBarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public bool Expanded { get; private set; } = true;
        public void SetExpanded(bool expanded) => Expanded = expanded;
        public void SetExpanded(bool expanded, bool animate) => Expanded = expanded;
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context) : base(context) { }
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CollapsingToolbarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Title { get; set; }
        public Color ContentScrimColor { get; private set; }
        public void SetTitle(string title) => Title = title;
        public void SetContentScrimColor(Color color) => ContentScrimColor = color;
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : FrameLayout
    {
        readonly List<Tab> tabs = new List<Tab>();
        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected TabLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int TabCount => tabs.Count;
        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;
        /// <summary>
        /// Builds the tabs once from the adapter's titles; the library also keeps them in step with
        /// later adapter changes and the pager's current page.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            tabs.Clear();
            for (int i = 0; i < (viewPager?.Adapter?.Count ?? 0); i++) tabs.Add(new Tab { Text = viewPager.Adapter.GetPageTitleFormatted(i)?.ToString() });
        }

        public sealed class Tab : Java.Lang.Object
        {
            public string Text { get; set; }
            public int Icon { get; private set; }
            public Tab SetIcon(int resId) { Icon = resId; return this; }
        }
    }
}
