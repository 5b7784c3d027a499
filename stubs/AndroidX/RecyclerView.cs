// Stand-in for Xamarin.AndroidX.RecyclerView (AndroidX.RecyclerView.Widget): the list holds its adapter and
// decorations; it lays nothing out, but makes and binds a holder for each item when its adapter changes, so the
// adapters' code runs; an ItemTouchHelper is attached as a decoration, and there is no user here to swipe.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        Adapter adapter;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Adapter GetAdapter() => adapter;
        public virtual void SetAdapter(Adapter value)
        {
            if (adapter != null) adapter.Observers.Remove(this);
            adapter = value;
            if (adapter != null) { adapter.Observers.Add(this); BindItems(); }
        }
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        // The holders made for the adapter's items, by position.
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        internal void BindItems()
        {
            foreach (var h in holders) if (h.ItemView.Parent == this) RemoveView(h.ItemView);
            holders.Clear();
            for (int position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.AdapterPosition = position;
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Observers = new List<RecyclerView>();
            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            /// <summary>
            /// Every observing list rebuilds and rebinds all of its holders at once, while AndroidX
            /// only marks the data changed and rebinds the visible items at the next layout.
            /// </summary>
            public void NotifyDataSetChanged() { foreach (var r in Observers.ToArray()) r.BindItems(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0, Vertical = 1;
        /// <summary>
        /// The context is not used and Drawable stays null until it is set; AndroidX takes the
        /// theme's list divider as the default drawable and throws for an orientation other than
        /// Horizontal or Vertical.
        /// </summary>
        public DividerItemDecoration(Context context, int orientation) { Orientation = orientation; }
        public int Orientation { get; }
        public Drawable Drawable { get; set; }
    }

    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1, Down = 2, Left = 4, Right = 8, Start = 16, End = 32;

        public ItemTouchHelper(Callback callback) { }
        public void AttachToRecyclerView(RecyclerView recyclerView) => recyclerView?.AddItemDecoration(this);

        public abstract class Callback : Java.Lang.Object
        {
            protected Callback() { }
            protected Callback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState) { }
            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
        }

        public abstract class SimpleCallback : Callback
        {
            readonly int swipeDirs;
            protected SimpleCallback(int dragDirs, int swipeDirs) { this.swipeDirs = swipeDirs; }
            protected SimpleCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => swipeDirs;
        }
    }
}
