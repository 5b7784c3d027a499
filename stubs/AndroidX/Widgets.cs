// Stand-in for Xamarin.AndroidX.Core, .DrawerLayout, .SwipeRefreshLayout and .ViewPager: the drawer opens and closes
// (telling its listeners), the refresh layout holds its state, the pager holds its adapter and current page.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }

    // Hands out a content: address for a file of the app (there is no other app to read it here).
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Only the file's name goes into the address, so two files with the same name in different
        /// folders get the same address; AndroidX builds the path from the roots in the provider's
        /// paths file and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeDataString(file.Name)}");
    }
}

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 8388611, End = 8388613;
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        readonly Dictionary<int, Android.Views.View> drawers = new Dictionary<int, Android.Views.View>();
        readonly HashSet<int> open = new HashSet<int>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);
        public bool IsDrawerOpen(int drawerGravity) => open.Contains(drawerGravity);
        public void OpenDrawer(int gravity)
        {
            if (!open.Add(gravity)) return;
            var view = Drawer(gravity);
            foreach (var l in listeners.ToArray()) l.OnDrawerOpened(view);
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(view));
        }
        public void CloseDrawer(int gravity)
        {
            if (!open.Remove(gravity)) return;
            var view = Drawer(gravity);
            foreach (var l in listeners.ToArray()) l.OnDrawerClosed(view);
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(view));
        }
        public void CloseDrawers() { foreach (var g in new List<int>(open)) CloseDrawer(g); }
        /// <summary>
        /// A gravity with no drawer gets a new blank view, so opening or closing it still tells the
        /// listeners; AndroidX throws when no child drawer has that gravity, and it matches Start
        /// and Left by layout direction, where here the numbers must be equal.
        /// </summary>
        Android.Views.View Drawer(int gravity) => drawers.TryGetValue(gravity, out var v) ? v : drawers[gravity] = new Android.Views.View(Context);

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(Android.Views.View drawerView);
            void OnDrawerOpened(Android.Views.View drawerView);
        }

        public class DrawerOpenedEventArgs : EventArgs { public DrawerOpenedEventArgs(Android.Views.View drawerView) { DrawerView = drawerView; } public Android.Views.View DrawerView { get; } }
        public class DrawerClosedEventArgs : EventArgs { public DrawerClosedEventArgs(Android.Views.View drawerView) { DrawerView = drawerView; } public Android.Views.View DrawerView { get; } }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool Refreshing { get; set; }
        /// <summary>
        /// Nothing here raises Refresh, since there is no swipe gesture; in AndroidX it is raised
        /// when the user pulls down to refresh.
        /// </summary>
        public event EventHandler Refresh;
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        /// <summary>
        /// Pages already made are kept and none are made again here, whereas in AndroidX this call
        /// makes the pager ask the adapter for its items anew.
        /// </summary>
        public virtual void NotifyDataSetChanged() { }
    }

    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0, ScrollStateDragging = 1, ScrollStateSettling = 2;
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        int currentItem;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();
        PagerAdapter adapter;
        int offscreenPageLimit = 1;

        // The pages around the current one (OffscreenPageLimit on each side) are made by the adapter, as the pager
        // does when it is laid out.
        public PagerAdapter Adapter { get => adapter; set { adapter = value; pages.Clear(); Populate(); } }
        public int OffscreenPageLimit { get => offscreenPageLimit; set { offscreenPageLimit = Math.Max(1, value); Populate(); } }
        void Populate()
        {
            if (adapter == null) return;
            for (int i = Math.Max(0, currentItem - offscreenPageLimit); i <= Math.Min(adapter.Count - 1, currentItem + offscreenPageLimit); i++)
                if (!pages.ContainsKey(i)) pages[i] = adapter.InstantiateItem(this, i);
        }
        public int CurrentItem { get => currentItem; set => SetCurrentItem(value, false); }
        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (Adapter != null) item = Math.Max(0, Math.Min(item, Adapter.Count - 1));
            if (item == currentItem) return;
            currentItem = item;
            Populate();
            foreach (var l in listeners.ToArray()) l.OnPageSelected(item);
            foreach (var l in listeners.ToArray()) l.OnPageScrollStateChanged(ScrollStateIdle);
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }
    }
}
