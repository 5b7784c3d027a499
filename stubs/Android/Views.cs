// Stand-in for Mono.Android's Android.Views: views that draw nothing but hold what is set on them; FindViewById hands
// back one instance per id (made on first ask), menus hand back one item per id, inflating gives a plain view.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    // The views looked up by id in one activity or view: one instance per id, created on first ask with a constructor
    // taking a Context (or none); asked again for a more derived type, the view of that type takes the id.
    internal sealed class ViewLookup
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        public View Root;
        public View Focused;

        public void Clear() { views.Clear(); Root = null; }

        public T Find<T>(int id, Context context) where T : View
        {
            lock (views)
            {
                if (views.TryGetValue(id, out var found) && found is T same) return same;
                var inRoot = Root?.FindInTree(id);
                if (inRoot is T rooted) return rooted;
                var view = Create<T>(context);
                if (view == null) return null;
                view.Id = id;
                view.LayoutParameters ??= new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                views[id] = view;
                return view;
            }
        }

        internal static T Create<T>(Context context) where T : View => Create(typeof(T), context) as T;

        // With the first constructor of these that the type has: (Context, IAttributeSet) as a layout inflates it, (Context),
        // (), one taking a Context first (the rest left default), (IntPtr, JniHandleOwnership).
        internal static View Create(Type type, Context context)
        {
            if (type.IsAbstract || type.IsInterface) type = typeof(ViewGroup).IsAssignableFrom(type) ? typeof(FrameLayoutView) : typeof(View);
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Type[] Params(ConstructorInfo c) => Array.ConvertAll(c.GetParameters(), p => p.ParameterType);
            bool Is(ConstructorInfo c, params Type[] types) => System.Linq.Enumerable.SequenceEqual(Params(c), types);
            var ctor = Array.Find(ctors, c => Is(c, typeof(Context), typeof(IAttributeSet))) ?? Array.Find(ctors, c => Is(c, typeof(Context)))
                ?? Array.Find(ctors, c => Is(c)) ?? Array.Find(ctors, c => Params(c).Length > 0 && Params(c)[0] == typeof(Context))
                ?? Array.Find(ctors, c => Is(c, typeof(IntPtr), typeof(JniHandleOwnership)));
            if (ctor == null) return null;
            var args = Array.ConvertAll(ctor.GetParameters(), p => p.ParameterType == typeof(Context) ? context
                : p.ParameterType == typeof(JniHandleOwnership) ? JniHandleOwnership.DoNotTransfer
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            var view = (View)ctor.Invoke(args);
            view.Context ??= context;
            return view;
        }

        // A plain view group standing where an abstract one is asked for.
        sealed class FrameLayoutView : ViewGroup { public FrameLayoutView(Context context) : base(context) { } }
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        /// <summary>
        /// The theme id is dropped in this stub, unlike Android, where this wrapper applies that
        /// theme to the base context.
        /// </summary>
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) { }
    }

    public class View : Java.Lang.Object
    {
        static int nextId = 0x00FF0000;
        internal readonly ViewLookup Views = new ViewLookup();
        int width, height, measuredWidth, measuredHeight;

        public View(Context context) { Context = context; }
        /// <summary>
        /// The attribute set is ignored here, so no layout or style attributes are applied to the
        /// view, unlike Android.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; internal set; }
        public Resources Resources => Context?.Resources ?? App.Application.Context.Resources;
        public virtual int Id { get; set; } = -1;
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool ClipToOutline { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width => width;
        public int Height => height;
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int MeasuredHeight => measuredHeight;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MinimumHeight { get; private set; }
        public int MinimumWidth { get; private set; }
        public Color BackgroundColor { get; private set; }
        public int BackgroundResource { get; private set; }
        public ViewGroup Parent { get; internal set; }
        /// <summary>
        /// Always a binder here, even for a view that is not attached; Android returns null for a
        /// detached view.
        /// </summary>
        public IBinder WindowToken { get; } = new Binder();
        public bool IsFocused { get; private set; }
        // The layout this view was inflated from (0 for a view made in code).
        public int LayoutId { get; internal set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextId);

        /// <summary>
        /// When no view with the id is found, this stub makes one and keeps it for the id; Android
        /// returns null.
        /// </summary>
        public T FindViewById<T>(int id) where T : View { Views.Root = this; return Views.Find<T>(id, Context); }
        public View FindViewById(int id) => FindViewById<View>(id);
        internal virtual View FindInTree(int id) => Id == id ? this : null;

        /// <summary>
        /// Each call adds a handler and a null listener removes nothing, unlike Android, which
        /// replaces the one listener and makes the view clickable.
        /// </summary>
        public void SetOnClickListener(IOnClickListener l) { if (l != null) Click += (s, e) => l.OnClick(this); }
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
            return OnTouchEvent(e);
        }
        /// <summary>
        /// Always false here, so a touch never raises Click; Android's default handling performs
        /// the click on a clickable, enabled view.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual void ClearFocus() { if (IsFocused) { IsFocused = false; FocusChange?.Invoke(this, new FocusChangeEventArgs(false)); } }

        public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;
        public virtual void SetBackgroundResource(int resid) => BackgroundResource = resid;
        public virtual void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public virtual void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
        /// <summary>
        /// The whole display size from the resources is given here; Android leaves out the area
        /// covered by system decorations such as the status bar.
        /// </summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect) { var m = Resources.DisplayMetrics; outRect.Set(0, 0, m.WidthPixels, m.HeightPixels); }

        // Nothing is drawn: invalidating draws once onto a canvas that keeps nothing, so OnDraw's code runs.
        public virtual void Invalidate() { if (width > 0 && height > 0) OnDraw(new Canvas(width, height)); }
        public void PostInvalidate() => Post(Invalidate);
        public bool Post(Action action) => new Handler().Post(action);
        public bool PostDelayed(Action action, long delayMillis) => new Handler().PostDelayed(action, delayMillis);

        /// <summary>
        /// Android throws IllegalStateException when OnMeasure does not call SetMeasuredDimension;
        /// this stub does not check.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        /// <summary>
        /// The spec size is taken whatever the mode, and the minimum width and height are ignored.
        /// Android's default falls back to the suggested minimum for an unspecified mode.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { this.measuredWidth = measuredWidth; this.measuredHeight = measuredHeight; }
        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r - l != width || b - t != height;
            int oldWidth = width, oldHeight = height;
            Left = l; Top = t; width = r - l; height = b - t;
            // As Android's setFrame: a new size is told to the view before it lays out.
            if (width != oldWidth || height != oldHeight) OnSizeChanged(width, height, oldWidth, oldHeight);
            OnLayout(changed, l, t, r, b);
        }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }

        public static class MeasureSpec
        {
            const int ModeMask = 0x3 << 30;
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }
    }

    public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 1 << 30 }

    public interface IBinder : IJavaObject { }
    sealed class Binder : Java.Lang.Object, IBinder { }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved here. Android throws
            // IllegalStateException instead.
            child.Parent?.RemoveView(child);
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            // An index past the end appends the child here. Android throws
            // IndexOutOfBoundsException for it. Both treat a negative index as append.
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
        }
        public virtual void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child); }
        public virtual void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        public virtual void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }
        public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
        internal override View FindInTree(int id)
        {
            if (Id == id) return this;
            foreach (var c in children) if (c.FindInTree(id) is View v) return v;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2, FillParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public class Window : Java.Lang.Object
    {
        readonly Context context;
        View decorView;
        internal Window(Context context) { this.context = context; }
        public View DecorView => decorView ??= new ViewGroup(context);
        /// <summary>
        /// The flags are ignored here. Android sets them on the window's attributes, for example to
        /// keep the screen on.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
    }

    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Secure = 0x2000, DrawsSystemBarBackgrounds = int.MinValue }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }
        public Context Context => context;
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        // No layout files here: a plain view group standing for the layout, whose FindViewById hands out one view
        // per id; attached to the root when asked.
        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new ViewGroup(root?.Context ?? context) { LayoutId = resource };
            if (attachToRoot && root != null) { root.AddView(view); return root; }
            return view;
        }
    }

    [Flags] public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public interface IMenu : IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        void Clear();
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        int IconResource { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        void SetShowAsAction(ShowAsAction actionEnum);
        bool CollapseActionView();
    }

    // A menu whose items are made on first ask by id (the menu files are not read here); inflating records the menu.
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> items = new List<MenuItem>();
        readonly Context context;
        public Menu(Context context) { this.context = context; }
        // The menu resources inflated into this menu, in order.
        public List<int> MenuResources { get; } = new List<int>();
        public int Size() => items.Count;
        public IMenuItem GetItem(int index) => items[index];
        /// <summary>
        /// An id with no item adds a new untitled item here. Android's FindItem returns null.
        /// </summary>
        public IMenuItem FindItem(int id) => items.Find(i => i.ItemId == id) ?? Add(0, id, items.Count, null);
        public IMenuItem Add(string title) => Add(0, 0, items.Count, title);
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(context, groupId, itemId, title);
            items.Add(item);
            return item;
        }
        public void Clear() => items.Clear();
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        readonly Context context;
        View actionView;
        internal MenuItem(Context context, int groupId, int itemId, string title) { this.context = context; GroupId = groupId; ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; private set; }
        public int IconResource { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }
        // The action view a menu file would name (a search view, mostly) is made by the host that knows its type.
        public static Func<Context, IMenuItem, View> ActionViewFactory { get; set; }
        public View ActionView => actionView ??= ActionViewFactory?.Invoke(context, this);
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int title) { TitleFormatted = context?.GetString(title); return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public IMenuItem SetIcon(int iconRes) { IconResource = iconRes; return this; }
        public IMenuItem SetIcon(Drawable icon) { IconResource = icon?.ResourceId ?? 0; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
        /// <summary>
        /// Always true here. Android returns false when the item has no expanded action view to
        /// collapse.
        /// </summary>
        public bool CollapseActionView() => true;
        public override string ToString() => TitleFormatted;
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        // The menu file's items, when the app's menu file is beside it (Resources/menu); the items code asks for
        // that are not in it are made when asked.
        public void Inflate(int menuRes, IMenu menu)
        {
            (menu as Menu)?.MenuResources.Add(menuRes);
            var doc = Resources.File("menu", menuRes);
            // Without a menu file the menu is left unchanged. Android throws
            // Resources.NotFoundException for an id that names no resource.
            if (doc == null) return;
            XNamespace android = Resources.AndroidNs, app = Resources.AppNs;
            foreach (var e in doc.Descendants("item"))
            {
                // The group is always 0 here. Android takes the group id from an enclosing group
                // element.
                var item = menu.Add(0, Resources.Id((string)e.Attribute(android + "id")), menu.Size(), Resources.Text((string)e.Attribute(android + "title")));
                item.SetVisible((string)e.Attribute(android + "visible") != "false");
                item.SetEnabled((string)e.Attribute(android + "enabled") != "false");
                item.SetCheckable((string)e.Attribute(android + "checkable") == "true");
                item.SetChecked((string)e.Attribute(android + "checked") == "true");
                var icon = (string)e.Attribute(android + "icon");
                if (icon != null && context != null) item.SetIcon(context.Resources.GetIdentifier(icon.Substring(icon.IndexOf('/') + 1), icon.Substring(1, icon.IndexOf('/') - 1), null));
                var show = (string)(e.Attribute(app + "showAsAction") ?? e.Attribute(android + "showAsAction")) ?? "";
                item.SetShowAsAction((show.Contains("always") ? ShowAsAction.Always : show.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never)
                    | (show.Contains("withText") ? ShowAsAction.WithText : 0) | (show.Contains("collapseActionView") ? ShowAsAction.CollapseActionView : 0));
            }
        }
    }

    public enum ActionModeType { Primary = 0, Floating = 1 }

    public class ActionMode : Java.Lang.Object
    {
        readonly ICallback callback;
        ActionMode(Context context, ICallback callback) { this.callback = callback; Menu = new Menu(context); MenuInflater = new MenuInflater(context); }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater { get; }
        public string Title { get; set; }
        public bool IsFinished { get; private set; }
        internal static ActionMode Start(Context context, ICallback callback)
        {
            var mode = new ActionMode(context, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return mode;
        }
        public void Invalidate() => callback.OnPrepareActionMode(this, Menu);
        public void Finish() { if (!IsFinished) { IsFinished = true; callback.OnDestroyActionMode(this); } }

        public interface ICallback : IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6,
        Mask = 0xFF, PointerIndexMask = 0xFF00, PointerIndexShift = 8,
    }

    // A touch made by the host or a test (one pointer, or several at given points).
    public class MotionEvent : Java.Lang.Object
    {
        readonly float[] xs, ys;
        MotionEvent(MotionEventActions action, float[] xs, float[] ys) { Action = action; this.xs = xs; this.ys = ys; }
        /// <summary>
        /// The down time, event time and meta state are dropped here; Android's event keeps them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, new[] { x }, new[] { y });
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        /// <summary>
        /// The same value as GetY here. Android gives the raw value in screen coordinates, not
        /// relative to the view.
        /// </summary>
        public float RawY => ys[0];
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
        /// <summary>
        /// The pointer id is the index here. On Android, ids stay with a finger while indices shift
        /// as pointers go up and down.
        /// </summary>
        public int GetPointerId(int pointerIndex) => pointerIndex;
        public int FindPointerIndex(int pointerId) => pointerId < xs.Length ? pointerId : -1;
        /// <summary>
        /// A no-op here. On Android, recycling returns the event to a pool, and it must not be used
        /// afterwards.
        /// </summary>
        public void Recycle() { }
    }

    // Of the gestures only down, a tap and a long press (held 500 ms without an up or a move) are recognised.
    public class GestureDetector : Java.Lang.Object
    {
        readonly SimpleOnGestureListener listener;
        MotionEvent down;
        bool longPressed;
        /// <summary>
        /// A listener that is not a SimpleOnGestureListener is kept as null, so OnTouchEvent
        /// returns false for every event. Android works with any IOnGestureListener.
        /// </summary>
        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener as SimpleOnGestureListener; }
        public bool OnTouchEvent(MotionEvent ev)
        {
            if (listener == null) return false;
            if (ev.ActionMasked == MotionEventActions.Down)
            {
                down = ev; longPressed = false;
                new Android.OS.Handler().PostDelayed(() => { if (down == ev) { longPressed = true; listener.OnLongPress(ev); } }, 500);
                return listener.OnDown(ev);
            }
            // A move beyond the touch slop (8 px) is no longer a press.
            if (ev.ActionMasked == MotionEventActions.Move && down != null && Math.Abs(ev.GetX() - down.GetX()) + Math.Abs(ev.GetY() - down.GetY()) > 8) down = null;
            if (ev.ActionMasked != MotionEventActions.Up) return false;
            var tap = down != null && !longPressed;
            down = null;
            return tap && listener.OnSingleTapUp(ev);
        }

        public interface IOnGestureListener : IJavaObject { }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }
        /// <summary>
        /// No pinch is ever recognised here. Scale stays 1 and no listener method is called, unlike
        /// Android.
        /// </summary>
        public bool OnTouchEvent(MotionEvent ev) => false;
        public bool IsInProgress => false;
        public float ScaleFactor => 1;

        public interface IOnScaleGestureListener : IJavaObject { }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    // There is no soft keyboard: hiding or showing it succeeds.
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => true;
    }
}
