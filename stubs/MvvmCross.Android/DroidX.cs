// Stand-in for MvvmCross 7 DroidX (MvvmCross.DroidX.RecyclerView, MvvmCross.DroidX, MvvmCross.DroidX.Material; not
// served): MvxRecyclerView with its MvxRecyclerAdapter (ItemsSource, item templates or a template selector, item click
// commands given the item), view holders bound to their item, MvxSwipeRefreshLayout with its refresh command.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }

    public class MvxDefaultTemplateSelector : IMvxTemplateSelector
    {
        public MvxDefaultTemplateSelector() { }
        public MvxDefaultTemplateSelector(int itemTemplateId) { ItemTemplateId = itemTemplateId; }
        public int ItemTemplateId { get; set; }
        public int GetItemViewType(object forItemObject) => 0;
        public int GetItemLayoutId(int fromViewType) => ItemTemplateId;
    }

    public abstract class MvxTemplateSelector<TItem> : IMvxTemplateSelector where TItem : class
    {
        public int ItemTemplateId { get; set; }
        public int GetItemViewType(object forItemObject) => SelectItemViewType(forItemObject as TItem);
        public abstract int GetItemLayoutId(int fromViewType);
        protected abstract int SelectItemViewType(TItem forItemObject);
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    public interface IMvxRecyclerViewHolder : IMvxBindingContextOwner
    {
        object DataContext { get; set; }
        int Id { get; set; }
        ICommand Click { get; set; }
        ICommand LongClick { get; set; }
    }

    public class MvxRecyclerViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder, IMvxRecyclerViewHolder
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
        {
            BindingContext = context;
            itemView.Click += (s, e) => Run(Click);
            itemView.LongClick += (s, e) => Run(LongClick);
        }

        protected MvxRecyclerViewHolder(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

        void Run(ICommand command)
        {
            if (command != null && command.CanExecute(DataContext)) command.Execute(DataContext);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public object DataContext { get => BindingContext.DataContext; set => BindingContext.DataContext = value; }
        public int Id { get; set; }
        public ICommand Click { get; set; }
        public ICommand LongClick { get; set; }
    }

    public interface IMvxRecyclerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        IMvxTemplateSelector ItemTemplateSelector { get; set; }
        ICommand ItemClick { get; set; }
        ICommand ItemLongClick { get; set; }
        object GetItem(int viewPosition);
        int ItemTemplateId { get; set; }
        void NotifyDataSetChanged();
    }

    public class MvxRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter, IMvxRecyclerAdapter
    {
        IEnumerable _itemsSource;
        IMvxTemplateSelector _itemTemplateSelector;

        public MvxRecyclerAdapter() : this(null) { }

        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
        {
            BindingContext = bindingContext ?? MvxAndroidBindingContext.Inflating ?? new MvxAndroidBindingContext(global::Android.App.Application.Context, null);
        }

        public MvxRecyclerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected IMvxAndroidBindingContext BindingContext { get; }
        public ICommand ItemClick { get; set; }
        public ICommand ItemLongClick { get; set; }

        public int ItemTemplateId
        {
            get => _itemTemplateSelector?.ItemTemplateId ?? 0;
            set => ItemTemplateSelector = new MvxDefaultTemplateSelector(value);
        }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => _itemTemplateSelector;
            set { _itemTemplateSelector = value; NotifyDataSetChanged(); }
        }

        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnItemsSourceCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged now) now.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Here every collection change refreshes the whole list. MvvmCross's adapter turns adds,
        /// removes, moves and replaces into the matching item-range notifications and refreshes
        /// everything only on a reset.
        /// </summary>
        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int ItemCount => _itemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetItem(int viewPosition) => _itemsSource?.Cast<object>().ElementAtOrDefault(viewPosition);

        public override int GetItemViewType(int position) => _itemTemplateSelector?.GetItemViewType(GetItem(position)) ?? 0;

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context ?? BindingContext?.Context, BindingContext?.LayoutInflaterHolder);
            var layoutId = _itemTemplateSelector?.GetItemLayoutId(viewType) ?? 0;
            var view = layoutId != 0 ? itemBindingContext.BindingInflate(layoutId, parent, false) : new ViewGroup(parent.Context);
            return new MvxRecyclerViewHolder(view, itemBindingContext) { Click = ItemClick, LongClick = ItemLongClick };
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is IMvxRecyclerViewHolder bindable)
            {
                bindable.Click = ItemClick;
                bindable.LongClick = ItemLongClick;
                bindable.DataContext = GetItem(position);
            }
        }
    }

    /// <summary>A recycler view with an MvxRecyclerAdapter; a new adapter takes over the items, templates and commands set so far.</summary>
    public class MvxRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0, new MvxRecyclerAdapter()) { }

        /// <summary>
        /// Here defStyle is ignored and attrs only reach the base view. MvvmCross passes defStyle
        /// on and reads the item template id or template selector from the layout attributes.
        /// </summary>
        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter) : base(context, attrs)
        {
            Adapter = adapter;
        }

        protected MvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as IMvxRecyclerAdapter;
            set
            {
                var old = Adapter;
                if (old != null && value != null)
                {
                    if (value.ItemTemplateSelector == null) value.ItemTemplateSelector = old.ItemTemplateSelector;
                    value.ItemClick = value.ItemClick ?? old.ItemClick;
                    value.ItemLongClick = value.ItemLongClick ?? old.ItemLongClick;
                    if (value.ItemsSource == null) value.ItemsSource = old.ItemsSource;
                }
                SetAdapter(value as Adapter);
            }
        }

        public IEnumerable ItemsSource { get => Adapter?.ItemsSource; set { if (Adapter != null) Adapter.ItemsSource = value; } }
        public int ItemTemplateId { get => Adapter?.ItemTemplateId ?? 0; set { if (Adapter != null) Adapter.ItemTemplateId = value; } }
        public IMvxTemplateSelector ItemTemplateSelector { get => Adapter?.ItemTemplateSelector; set { if (Adapter != null) Adapter.ItemTemplateSelector = value; } }
        public ICommand ItemClick { get => Adapter?.ItemClick; set { if (Adapter != null) Adapter.ItemClick = value; } }
        public ICommand ItemLongClick { get => Adapter?.ItemLongClick; set { if (Adapter != null) Adapter.ItemLongClick = value; } }
    }
}

namespace MvvmCross.DroidX
{
    public class MvxSwipeRefreshLayout : AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout
    {
        public MvxSwipeRefreshLayout(Context context) : this(context, null) { }

        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Refresh += (s, e) =>
            {
                if (RefreshCommand != null && RefreshCommand.CanExecute(null)) RefreshCommand.Execute(null);
            };
        }

        public ICommand RefreshCommand { get; set; }
    }
}

namespace MvvmCross.DroidX.Material
{
    /// <summary>
    /// This stub derives from plain EditText, while MvvmCross's class derives from the Material
    /// TextInputEditText.
    /// </summary>
    public class MvxTextInputEditText : global::Android.Widget.EditText
    {
        public MvxTextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
