// Stand-in for MvvmCross 7 Android binding (MvvmCross.Platforms.Android.Binding.*; not served): the Android binding
// context, BindingInflate (reads the app's layout file, Resources/layout/<name>.xml beside the app, makes its views by
// element type with their ids, and binds each MvxBind to the context's data context; without the file it inflates a
// plain view as the Android stand-in does), list views and adapters with item templates, and the default binding setup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>Registers the target-binding registry in IoC and lets the setup fill it (FillTargetFactories).</summary>
    public class MvxAndroidBindingBuilder
    {
        /// <summary>
        /// Only the target-binding registry is made and registered here; the real builder also sets
        /// up the binding parser, value converters and MvvmCross's default Android target bindings,
        /// which this stub replaces with the registry's own name-based defaults.
        /// </summary>
        public virtual void DoRegistration(Action<IMvxTargetBindingFactoryRegistry> fillTargetFactories)
        {
            var registry = new MvxTargetBindingFactoryRegistry();
            Mvx.IoCProvider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            fillTargetFactories?.Invoke(registry);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        Context Context { get; set; }
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null) : base(source)
        {
            Context = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public Context Context { get; set; }
        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public virtual View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => MvxLayoutBinder.Inflate(this, Context ?? viewGroup?.Context ?? global::Android.App.Application.Context, resourceId, viewGroup, attachToRoot);

        /// <summary>The binding context being inflated into on this thread (list views made by a layout take it for their adapter).</summary>
        [ThreadStatic] internal static IMvxAndroidBindingContext Inflating;
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => owner.BindingInflate(resourceId, viewGroup, viewGroup != null);

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var context = owner.BindingContext as IMvxAndroidBindingContext;
            var droidContext = owner as Context ?? (owner as AndroidX.Fragment.App.Fragment)?.Activity ?? context?.Context;
            if (context == null)
                return LayoutInflater.From(droidContext ?? global::Android.App.Application.Context).Inflate(resourceId, viewGroup, attachToRoot);
            if (droidContext != null) context.Context = droidContext;
            return context.BindingInflate(resourceId, viewGroup, attachToRoot);
        }
    }

    /// <summary>
    /// Builds a layout's views from its file: under a plain view group standing for the layout (as the Android stand-in's
    /// inflater makes), the elements as views of their type with their ids, so FindViewById finds them; each MvxBind becomes
    /// a binding on the context, each MvxItemTemplate the list's item template.
    /// </summary>
    static class MvxLayoutBinder
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, List<Type>> _viewTypes;

        public static View Inflate(IMvxAndroidBindingContext bindingContext, Context context, int resourceId, ViewGroup root, bool attachToRoot)
        {
            var layout = (ViewGroup)LayoutInflater.From(context).Inflate(resourceId, null, false);
            var document = Load(context, resourceId);
            if (document != null)
            {
                var previous = MvxAndroidBindingContext.Inflating;
                MvxAndroidBindingContext.Inflating = bindingContext;
                try { Build(bindingContext, context, document.Root, layout); }
                finally { MvxAndroidBindingContext.Inflating = previous; }
            }
            if (attachToRoot && root != null) { root.AddView(layout); return root; }
            return layout;
        }

        static XDocument Load(Context context, int resourceId)
        {
            try
            {
                var name = context.Resources.GetResourceEntryName(resourceId);
                var path = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml");
                return File.Exists(path) ? XDocument.Load(path) : null;
            }
            catch (Exception) { return null; }
        }

        static void Build(IMvxAndroidBindingContext bindingContext, Context context, XElement element, ViewGroup parent)
        {
            var name = element.Name.LocalName;
            if (name == "merge") { foreach (var child in element.Elements()) Build(bindingContext, context, child, parent); return; }
            if (name == "include")
            {
                var included = (string)element.Attribute("layout");
                // Only the include's layout attribute is read, so an android:id or layout
                // attribute on the include does not reach the included views, unlike Android,
                // which applies an include's id to the included root.
                var id = included == null ? 0 : context.Resources.GetIdentifier(included.Substring(included.IndexOf('/') + 1), "layout", null);
                if (id != 0 && Load(context, id) is XDocument doc) Build(bindingContext, context, doc.Root, parent);
                return;
            }
            var view = Create(name, context);
            var idText = (string)element.Attribute(AndroidNs + "id");
            if (idText != null && idText.Contains("/"))
            {
                var id = context.Resources.GetIdentifier(idText.Substring(idText.IndexOf('/') + 1), "id", null);
                if (id != 0) view.Id = id;
            }
            parent.AddView(view);
            var template = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "MvxItemTemplate");
            if (template != null && view.GetType().GetProperty("ItemTemplateId") is PropertyInfo templateProperty)
                templateProperty.SetValue(view, context.Resources.GetIdentifier(template.Value.Substring(template.Value.IndexOf('/') + 1), "layout", null));
            var bind = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "MvxBind");
            if (bind != null)
                foreach (var description in MvxBindingDescription.Parse(bind.Value))
                    bindingContext.RegisterBinding(view, new MvxFullBinding(view, description));
            if (view is ViewGroup group && !(view is AdapterView))
                foreach (var child in element.Elements())
                    Build(bindingContext, context, child, group);
        }

        /// <summary>A view of the element's class: a framework name (TextView) or a dotted name (mvvmcross.droidx.recyclerview.MvxRecyclerView), matched on the class name and its package.</summary>
        static View Create(string elementName, Context context)
        {
            var type = ViewType(elementName);
            if (type != null)
            {
                // (Context, IAttributeSet) as Android's layout inflater makes it, else (Context).
                foreach (var args in new[] { new object[] { context, null }, new object[] { context } })
                {
                    // The attribute set passed is always null, so none of the element's XML
                    // attributes (text, sizes, visibility) reach the view, whereas Android's
                    // inflater passes them all; only the id, MvxItemTemplate and MvxBind are
                    // applied, by Build.
                    var ctor = type.GetConstructor(args.Length == 1 ? new[] { typeof(Context) } : new[] { typeof(Context), typeof(IAttributeSet) });
                    if (ctor == null) continue;
                    try { return (View)ctor.Invoke(args); }
                    catch (Exception ex)
                    {
                        MvvmCross.Logging.MvxLog.Instance?.Log(MvvmCross.Logging.MvxLogLevel.Warn, () => "Binding: making a " + elementName + " failed", ex.InnerException ?? ex);
                    }
                }
            }
            // An unknown element name, or one whose view cannot be made, becomes a plain ViewGroup
            // here, whereas Android's inflater throws an InflateException for a class it cannot
            // make.
            return new ViewGroup(context);
        }

        static Type ViewType(string elementName)
        {
            lock (typeof(MvxLayoutBinder))
            {
                if (_viewTypes == null)
                    _viewTypes = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(MvxTypesOf)
                        .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(View).IsAssignableFrom(t))
                        .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.ToList());
            }
            var dot = elementName.LastIndexOf('.');
            var simple = elementName.Substring(dot + 1);
            if (!_viewTypes.TryGetValue(simple, out var candidates)) return null;
            if (dot < 0) return candidates.FirstOrDefault(t => t.Namespace?.StartsWith("Android.") == true) ?? candidates[0];
            var package = elementName.Substring(0, dot).ToLowerInvariant();
            var last = package.Substring(package.LastIndexOf('.') + 1);
            return candidates.FirstOrDefault(t => (t.Namespace ?? "").ToLowerInvariant() == package)
                   ?? candidates.FirstOrDefault(t => (t.Namespace ?? "").ToLowerInvariant().EndsWith(last))
                   ?? candidates[0];
        }

        static Type[] MvxTypesOf(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
            catch (Exception) { return new Type[0]; }
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>Wraps a .NET item where Android's adapter hands out Java objects.</summary>
    public class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object theObject) { Object = theObject; }
        public object Object { get; }
    }

    public interface IMvxListItemView
    {
        int TemplateId { get; }
        View Content { get; }
        object DataContext { get; set; }
    }

    /// <summary>A list row: the item template inflated with its own binding context, whose data context is the row's item.</summary>
    public class MvxListItemView : FrameLayout, IMvxListItemView, IMvxBindingContextOwner
    {
        public MvxListItemView(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, ViewGroup parent, int templateId)
            : base(context)
        {
            TemplateId = templateId;
            var bindingContext = new MvxAndroidBindingContext(context, layoutInflaterHolder, dataContext);
            BindingContext = bindingContext;
            if (templateId != 0) Content = bindingContext.BindingInflate(templateId, this, true) == this ? GetChildAt(ChildCount - 1) : null;
        }

        public IMvxBindingContext BindingContext { get; set; }
        public int TemplateId { get; }
        public View Content { get; }
        public object DataContext { get => BindingContext.DataContext; set => BindingContext.DataContext = value; }
    }

    public interface IMvxAdapter : IListAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        object GetRawItem(int position);
    }

    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        IEnumerable _itemsSource;

        public MvxAdapter(Context context) : this(context, MvxAndroidBindingContext.Inflating ?? new MvxAndroidBindingContext(context, null)) { }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext;
        }

        protected MvxAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected Context Context { get; }
        protected IMvxAndroidBindingContext BindingContext { get; }
        public int ItemTemplateId { get; set; }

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

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int Count => _itemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetRawItem(int position) => _itemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override Java.Lang.Object GetItem(int position) => new MvxJavaContainer(GetRawItem(position));

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
            => GetBindableView(convertView, GetRawItem(position), parent, ItemTemplateId);

        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (convertView is IMvxListItemView existing && existing.TemplateId == templateId)
            {
                existing.DataContext = dataContext;
                return convertView;
            }
            return CreateBindableView(dataContext, parent, templateId) as View;
        }

        protected virtual IMvxListItemView CreateBindableView(object dataContext, ViewGroup parent, int templateId)
            => new MvxListItemView(Context, BindingContext?.LayoutInflaterHolder, dataContext, parent, templateId);
    }

    /// <summary>A list view with an MvxAdapter: ItemsSource, ItemTemplateId and the ItemClick/ItemLongClick commands (given the item).</summary>
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context)) { }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            Adapter = adapter;
            base.ItemClick += (s, e) => Run(ItemClick, e.Position);
            base.ItemLongClick += (s, e) => Run(ItemLongClick, e.Position);
        }

        protected MvxListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        void Run(ICommand command, int position)
        {
            var item = Adapter?.GetRawItem(position);
            if (command != null && command.CanExecute(item)) command.Execute(item);
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set
            {
                var old = Adapter;
                if (old != null && value != null && value.ItemsSource == null)
                {
                    value.ItemTemplateId = old.ItemTemplateId;
                    value.ItemsSource = old.ItemsSource;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource { get => Adapter?.ItemsSource; set { if (Adapter != null) Adapter.ItemsSource = value; } }
        public int ItemTemplateId { get => Adapter?.ItemTemplateId ?? 0; set { if (Adapter != null) Adapter.ItemTemplateId = value; } }
        public new ICommand ItemClick { get; set; }
        public new ICommand ItemLongClick { get; set; }
    }

    public class MvxAutoCompleteTextView : AutoCompleteTextView
    {
        /// <summary>
        /// Only the Android base is given; the real MvxAutoCompleteTextView also has ItemsSource,
        /// ItemTemplateId, PartialText and SelectedObject for binding, so a binding to those finds
        /// no target here.
        /// </summary>
        public MvxAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
