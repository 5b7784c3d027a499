// Stand-in for Xamarin.AndroidX.RecyclerView (AndroidX.RecyclerView.Widget): the list holds its adapter, layout manager
// and decorations; it lays nothing out, but makes and binds a holder for each item when its adapter changes, so the
// adapters' code runs; ItemTouchHelper swipes an item when asked (SwipeItem) as a user's swipe would.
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
        public LayoutManager GetLayoutManager() => Layout;
        public virtual void SetLayoutManager(LayoutManager layout) => Layout = layout;
        LayoutManager Layout;
        public bool HasFixedSize { get; set; }
        public IReadOnlyList<ItemDecoration> ItemDecorations => decorations;
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        public void RemoveItemDecoration(ItemDecoration decor) => decorations.Remove(decor);
        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < holders.Count ? holders[position] : null;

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
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }
            public void NotifyDataSetChanged() { foreach (var r in Observers.ToArray()) r.BindItems(); }
            public void NotifyItemChanged(int position) => NotifyDataSetChanged();
            public void NotifyItemInserted(int position) => NotifyDataSetChanged();
            public void NotifyItemRemoved(int position) => NotifyDataSetChanged();
            public void NotifyItemMoved(int fromPosition, int toPosition) => NotifyDataSetChanged();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => NotifyDataSetChanged();
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => NotifyDataSetChanged();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
            public int LayoutPosition => AdapterPosition;
            public int BindingAdapterPosition => AdapterPosition;
            public int ItemViewType { get; internal set; }
        }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context context) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
        public int Orientation { get; set; } = Vertical;
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0, Vertical = 1;
        public DividerItemDecoration(Context context, int orientation) { Orientation = orientation; }
        public int Orientation { get; }
        public Drawable Drawable { get; set; }
        public void SetDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1, Down = 2, Left = 4, Right = 8, Start = 16, End = 32;
        public const int ActionStateIdle = 0, ActionStateSwipe = 1, ActionStateDrag = 2;
        readonly Callback callback;
        RecyclerView recyclerView;

        public ItemTouchHelper(Callback callback) { this.callback = callback; }
        public void AttachToRecyclerView(RecyclerView recyclerView) { this.recyclerView = recyclerView; recyclerView?.AddItemDecoration(this); }

        // A user's swipe on the item at a position, in a direction the callback allows for it.
        public bool SwipeItem(int position, int direction)
        {
            var holder = recyclerView?.FindViewHolderForAdapterPosition(position);
            if (holder == null || (callback.GetSwipeDirsFor(recyclerView, holder) & direction) == 0) return false;
            callback.OnSelectedChanged(holder, ActionStateSwipe);
            callback.OnSwiped(holder, direction);
            callback.OnSelectedChanged(null, ActionStateIdle);
            return true;
        }

        public abstract class Callback : Java.Lang.Object
        {
            protected Callback() { }
            protected Callback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState) { }
            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
            internal int GetSwipeDirsFor(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => (GetMovementFlags(recyclerView, viewHolder) >> 8) & 0xFF;
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags << 8) | dragFlags | ((swipeFlags | dragFlags) << 16);
        }

        public abstract class SimpleCallback : Callback
        {
            readonly int dragDirs, swipeDirs;
            protected SimpleCallback(int dragDirs, int swipeDirs) { this.dragDirs = dragDirs; this.swipeDirs = swipeDirs; }
            protected SimpleCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => swipeDirs;
            public virtual int GetDragDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => dragDirs;
            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
                MakeMovementFlags(GetDragDirs(recyclerView, viewHolder), GetSwipeDirs(recyclerView, viewHolder));
        }
    }
}
