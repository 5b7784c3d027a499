// Stand-in for MvvmCross 7 Android presentation (MvvmCross.Platforms.Android.Presenters(.Attributes); not served): the
// presentation attributes and a presenter that finds the view for a view model in the view assemblies ([MvxViewFor],
// the type of the view's ViewModel property as MvxActivity<TViewModel>/MvxFragment<TViewModel> declare it, else the
// name: XView/XActivity/XFragment for XViewModel) and shows it on the Android stand-in host: an activity through an
// intent, a fragment into its host activity's container, a dialog fragment over the top activity. Shown lists what is
// on screen (view and view model, in order); Close finishes, removes or dismisses the view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    public enum MvxPopBackStack
    {
        None,
        Inclusive
    }

    public abstract class MvxBasePresentationAttribute : Attribute
    {
        public Type ViewModelType { get; set; }
        public Type ViewType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        /// <summary>
        /// The four animation arguments and transitionStyle are accepted here but not kept.
        /// MvvmCross keeps them as properties and applies them to the fragment transaction.
        /// </summary>
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = default(int), bool addToBackStack = false,
            int enterAnimation = int.MinValue, int exitAnimation = int.MinValue, int popEnterAnimation = int.MinValue, int popExitAnimation = int.MinValue,
            int transitionStyle = int.MinValue, Type fragmentHostViewType = null, bool isCacheableFragment = false, string tag = null,
            string popBackStackImmediateName = "", MvxPopBackStack popBackStackImmediateFlag = MvxPopBackStack.Inclusive)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
            FragmentHostViewType = fragmentHostViewType;
            IsCacheableFragment = isCacheableFragment;
            Tag = tag;
            PopBackStackImmediateName = popBackStackImmediateName;
            PopBackStackImmediateFlag = popBackStackImmediateFlag;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
        public Type FragmentHostViewType { get; set; }
        public bool IsCacheableFragment { get; set; }
        public string Tag { get; set; }
        public string PopBackStackImmediateName { get; set; }
        public MvxPopBackStack PopBackStackImmediateFlag { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxDialogFragmentPresentationAttribute : MvxFragmentPresentationAttribute
    {
        public MvxDialogFragmentPresentationAttribute(bool cancelable = true) { Cancelable = cancelable; }
        public bool Cancelable { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxShownView
    {
        public MvxShownView(object view, IMvxViewModel viewModel, Activity hostActivity)
        {
            View = view;
            ViewModel = viewModel;
            HostActivity = hostActivity;
        }

        /// <summary>The activity, fragment or dialog fragment shown.</summary>
        public object View { get; }
        public IMvxViewModel ViewModel { get; }
        /// <summary>The activity a fragment was shown in (the activity itself for an activity).</summary>
        public Activity HostActivity { get; }
        public string Kind => View is DialogFragment ? "dialog" : View is Fragment ? "fragment" : "activity";

        public override string ToString() => $"{Kind} {View.GetType().Name} ({ViewModel?.GetType().Name})"
                                             + (View is Fragment ? " in " + HostActivity?.GetType().Name : "");
    }

    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        static readonly Dictionary<Intent, IMvxViewModel> PendingForIntent = new Dictionary<Intent, IMvxViewModel>();
        readonly IEnumerable<Assembly> _viewAssemblies;
        readonly List<MvxShownView> _shown = new List<MvxShownView>();
        Dictionary<Type, Type> _viewsByViewModel;
        Dictionary<Type, Type> _viewModelsByView;

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            _viewAssemblies = androidViewAssemblies?.ToArray() ?? new Assembly[0];
        }

        /// <summary>What is shown and not yet closed, in the order shown (the last is on top).</summary>
        public IReadOnlyList<MvxShownView> Shown
        {
            get { lock (_shown) return _shown.ToArray(); }
        }

        /// <summary>Raised after each view is shown (the host may print it).</summary>
        public event EventHandler<MvxShownView> ViewShown;

        protected static Activity CurrentActivity => Instrumentation.Instance.CurrentActivity;

        public virtual async Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = request.ViewModelInstance ?? Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            request.ViewModelInstance = viewModel;
            var viewType = GetViewType(viewModel.GetType())
                           ?? throw new KeyNotFoundException("No view found for " + viewModel.GetType().FullName);
            if (typeof(Activity).IsAssignableFrom(viewType))
                return ShowActivity(viewType, viewModel);
            if (typeof(DialogFragment).IsAssignableFrom(viewType))
                return ShowDialogFragment(viewType, viewModel);
            if (typeof(Fragment).IsAssignableFrom(viewType))
                return await ShowFragment(viewType, viewModel).ConfigureAwait(true);
            throw new InvalidOperationException(viewType.FullName + " is neither an activity nor a fragment");
        }

        protected virtual bool ShowActivity(Type viewType, IMvxViewModel viewModel)
        {
            var context = (Context)CurrentActivity ?? Application.Context;
            var intent = new Intent(context, viewType);
            // The view model is in this static table only while StartActivity runs, so the
            // activity is found by its intent straight after. On Android, StartActivity returns
            // before the activity is created. MvvmCross puts the request in the intent's extras
            // and hands an existing instance over through its child view-model cache.
            lock (PendingForIntent) PendingForIntent[intent] = viewModel;
            try
            {
                context.StartActivity(intent);
            }
            finally
            {
                lock (PendingForIntent) PendingForIntent.Remove(intent);
            }
            var activity = Instrumentation.Instance.Activities.LastOrDefault(a => a.Intent == intent);
            if (activity == null || activity.IsFinishing) return activity != null;
            Add(new MvxShownView(activity, viewModel, activity));
            return true;
        }

        protected virtual async Task<bool> ShowFragment(Type viewType, IMvxViewModel viewModel)
        {
            var attribute = viewType.GetCustomAttributes<MvxFragmentPresentationAttribute>().FirstOrDefault() ?? new MvxFragmentPresentationAttribute();
            var host = HostActivity(attribute.ActivityHostViewModelType);
            if (host == null && attribute.ActivityHostViewModelType != null)
            {
                // The host activity is not there yet: shown first, with a view model of its own.
                await Show(new MvxViewModelRequest(attribute.ActivityHostViewModelType, null, null)).ConfigureAwait(true);
                host = HostActivity(attribute.ActivityHostViewModelType);
            }
            if (host == null) throw new InvalidOperationException("No activity to host " + viewType.Name);
            var fragment = (Fragment)Activator.CreateInstance(viewType);
            ((IMvxAndroidView)fragment).ViewModel = viewModel;
            var tag = attribute.Tag ?? viewType.Name;
            // Here only FragmentContentId, Tag and AddToBackStack shape the transaction. A
            // fragment host view type, caching and the pop-back-stack settings have no effect.
            // MvvmCross uses them for nested fragments, cached fragments and popping the back
            // stack before the fragment is shown.
            var transaction = host.SupportFragmentManager.BeginTransaction().Replace(attribute.FragmentContentId, fragment, tag);
            if (attribute.AddToBackStack) transaction.AddToBackStack(tag);
            var shown = new MvxShownView(fragment, viewModel, host);
            Add(shown);
            transaction.Commit();
            return true;
        }

        protected virtual bool ShowDialogFragment(Type viewType, IMvxViewModel viewModel)
        {
            var host = CurrentActivity as FragmentActivity ?? throw new InvalidOperationException("No activity to show " + viewType.Name + " over");
            var attribute = viewType.GetCustomAttribute<MvxDialogFragmentPresentationAttribute>();
            var dialog = (DialogFragment)Activator.CreateInstance(viewType);
            ((IMvxAndroidView)dialog).ViewModel = viewModel;
            dialog.Cancelable = attribute?.Cancelable ?? true;
            Add(new MvxShownView(dialog, viewModel, host));
            dialog.Show(host.SupportFragmentManager, attribute?.Tag ?? viewType.Name);
            return true;
        }

        /// <summary>The topmost activity of the host's stack showing a view model of the given type (the top one for none).</summary>
        protected virtual FragmentActivity HostActivity(Type hostViewModelType)
        {
            var activities = Instrumentation.Instance.Activities.Reverse().Where(a => !a.IsFinishing).OfType<FragmentActivity>();
            return hostViewModelType == null ? activities.FirstOrDefault()
                : activities.FirstOrDefault(a => a is IMvxAndroidView v && hostViewModelType.IsInstanceOfType(v.ViewModel));
        }

        void Add(MvxShownView shown)
        {
            lock (_shown) _shown.Add(shown);
            ViewShown?.Invoke(this, shown);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            MvxShownView shown;
            lock (_shown) shown = _shown.LastOrDefault(s => s.ViewModel == viewModel);
            if (shown == null) return Task.FromResult(false);
            lock (_shown) _shown.Remove(shown);
            switch (shown.View)
            {
                case DialogFragment dialog:
                    dialog.Dismiss();
                    break;
                case Fragment fragment:
                    if (fragment.FragmentManager != null && fragment.IsAdded)
                        fragment.FragmentManager.BeginTransaction().Remove(fragment).Commit();
                    break;
                case Activity activity:
                    activity.Finish();
                    break;
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Here every hint gives false and nothing changes. MvvmCross's presenter closes the view
        /// model named by a close hint and runs any hint handlers registered with it.
        /// </summary>
        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint) => Task.FromResult(false);

        /// <summary>The view type shown for a view model type (or for one of its base types).</summary>
        public virtual Type GetViewType(Type viewModelType)
        {
            EnsureViewsFound();
            for (var type = viewModelType; type != null; type = type.BaseType)
                if (_viewsByViewModel.TryGetValue(type, out var view))
                    return view;
            return null;
        }

        /// <summary>The view-model type a view type is for, or null.</summary>
        public virtual Type GetViewModelType(Type viewType)
        {
            EnsureViewsFound();
            return _viewModelsByView.TryGetValue(viewType, out var viewModelType) ? viewModelType : null;
        }

        void EnsureViewsFound()
        {
            lock (this)
            {
                if (_viewsByViewModel != null) return;
                var byView = new Dictionary<Type, Type>();
                var byViewModel = new Dictionary<Type, Type>();
                var naming = Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxNameMapping>(out var mapping)
                    ? mapping : new MvxPostfixAwareViewToViewModelNameMapping("View", "Activity", "Fragment");
                Dictionary<string, Type> viewModelsByName = null;
                foreach (var type in _viewAssemblies.SelectMany(TypesOf).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                             && (typeof(Activity).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t))))
                {
                    var viewModelType = type.GetCustomAttribute<MvxViewForAttribute>()?.ViewModel ?? ViewModelPropertyType(type);
                    if (viewModelType == null && typeof(IMvxAndroidView).IsAssignableFrom(type))
                    {
                        viewModelsByName = viewModelsByName ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(TypesOf)
                            .Where(t => !t.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(t))
                            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
                        viewModelsByName.TryGetValue(naming.Map(type.Name), out viewModelType);
                    }
                    if (viewModelType == null) continue;
                    byView[type] = viewModelType;
                    if (!byViewModel.ContainsKey(viewModelType)) byViewModel[viewModelType] = type;
                }
                _viewModelsByView = byView;
                _viewsByViewModel = byViewModel;
            }
        }

        /// <summary>The most derived ViewModel property whose type is a concrete view-model class.</summary>
        static Type ViewModelPropertyType(Type viewType)
        {
            for (var type = viewType; type != null; type = type.BaseType)
            {
                var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && typeof(IMvxViewModel).IsAssignableFrom(property.PropertyType) && !property.PropertyType.IsInterface)
                    return property.PropertyType;
            }
            return null;
        }

        static Type[] TypesOf(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
            catch (Exception) { return new Type[0]; }
        }

        /// <summary>
        /// The view model for a view being created: the one the presenter handed to its intent, else (an activity started
        /// otherwise) a new one of its view-model type loaded through the view-model loader; null if there is none.
        /// </summary>
        public static IMvxViewModel ViewModelFor(object view)
        {
            if (view is Activity activity && activity.Intent != null)
                lock (PendingForIntent)
                    if (PendingForIntent.TryGetValue(activity.Intent, out var pending)) return pending;
            if (!(view is Activity) || Mvx.IoCProvider == null || !Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter)
                || !(presenter is MvxAndroidViewPresenter android) || !(android.GetViewModelType(view.GetType()) is Type viewModelType)
                || !Mvx.IoCProvider.TryResolve<IMvxViewModelLoader>(out var loader))
                return null;
            return loader.LoadViewModel(new MvxViewModelRequest(viewModelType, null, null), null);
        }

        /// <summary>A view going away (finished, removed or dismissed by anyone) leaves the shown list.</summary>
        public static void ViewDestroyed(object view)
        {
            if (Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter) && presenter is MvxAndroidViewPresenter android)
                lock (android._shown) android._shown.RemoveAll(s => s.View == view);
        }
    }
}
