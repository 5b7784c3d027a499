// Stand-in for Xamarin.AndroidX.Fragment (AndroidX.Fragment.App): fragments with Android's lifecycle, driven by their
// host activity's (or parent fragment's) state; a transaction is carried out when committed, adding the fragment's
// view (from OnCreateView) to its container view.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        FragmentManager supportFragmentManager;
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this, null);

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); SupportFragmentManager.MoveTo(FragmentState.Created); }
        protected override void OnStart() { base.OnStart(); SupportFragmentManager.MoveTo(FragmentState.Started); }
        protected override void OnPostResume() { base.OnPostResume(); SupportFragmentManager.MoveTo(FragmentState.Resumed); }
        protected override void OnPause() { SupportFragmentManager.MoveTo(FragmentState.Started); base.OnPause(); }
        protected override void OnStop() { SupportFragmentManager.MoveTo(FragmentState.Created); base.OnStop(); }
        protected override void OnDestroy() { SupportFragmentManager.MoveTo(FragmentState.None); base.OnDestroy(); }

        // The options menu is the activity's items and those of its fragments that have one.
        public override void InvalidateOptionsMenu()
        {
            // The menu is rebuilt at once here; Android only marks it as invalid and rebuilds it
            // later.
            var menu = NewOptionsMenu();
            if (OnCreateOptionsMenu(menu))
            {
                SupportFragmentManager.ForEachMenuFragment(f => f.OnCreateOptionsMenu(menu, MenuInflater));
                OnPrepareOptionsMenu(menu);
                SupportFragmentManager.ForEachMenuFragment(f => f.OnPrepareOptionsMenu(menu));
            }
            OptionsMenu = menu;
        }
        protected virtual IMenu NewOptionsMenu() => new Menu(this);

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SupportFragmentManager.ForEach(f => f.OnConfigurationChanged(newConfig));
        }
    }

    public class Fragment : Java.Lang.Object
    {
        FragmentManager childFragmentManager;
        internal int State;
        internal ViewGroup Container;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Resources Resources => (Context ?? Application.Context).Resources;
        public virtual View View { get; internal set; }
        public string Tag { get; internal set; }
        public int Id { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool RetainInstance { get; set; }
        public bool IsAdded => State > FragmentState.None;
        public bool IsResumed => State == FragmentState.Resumed;
        /// <summary>
        /// A view hidden by a transaction still counts as visible here; Android also requires the
        /// fragment not to be hidden, its view to be attached to a window, and that view's
        /// visibility to be Visible.
        /// </summary>
        public bool IsVisible => IsAdded && View != null;
        public bool IsRemoving { get; internal set; }
        public Fragment ParentFragment { get; internal set; }
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(Activity, this);

        /// <summary>
        /// Throws InvalidOperationException here; AndroidX throws IllegalStateException.
        /// </summary>
        public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException($"Fragment {this} not attached to an activity.");
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        // Brings the fragment up or down to the given state, in Android's order.
        internal virtual void MoveTo(int target)
        {
            if (target > State)
            {
                if (State == FragmentState.None)
                {
                    // The container view is looked up when the view is made (the parent's view may not have been there
                    // when the fragment was added).
                    if (Id != 0) Container = ParentFragment != null ? ParentFragment.View?.FindViewById<ViewGroup>(Id) : Activity?.FindViewById<ViewGroup>(Id);
                    OnAttach(Activity);
                    OnCreate(null);
                    View = OnCreateView(LayoutInflater.From(Activity), Container, null);
                    if (View != null)
                    {
                        OnViewCreated(View, null);
                        if (Container != null && View.Parent == null && View != Container) Container.AddView(View);
                    }
                    OnActivityCreated(null);
                    State = FragmentState.Created;
                    childFragmentManager?.MoveTo(State);
                }
                if (target >= FragmentState.Started && State < FragmentState.Started) { OnStart(); State = FragmentState.Started; childFragmentManager?.MoveTo(State); }
                if (target >= FragmentState.Resumed && State < FragmentState.Resumed)
                {
                    OnResume(); State = FragmentState.Resumed; childFragmentManager?.MoveTo(State);
                    // A fragment with a menu that comes up in a running activity brings its items into the options menu.
                    if (HasOptionsMenu && Activity?.OptionsMenu != null) Activity.InvalidateOptionsMenu();
                }
            }
            else if (target < State)
            {
                childFragmentManager?.MoveTo(target);
                if (State == FragmentState.Resumed && target < State) { OnPause(); State = FragmentState.Started; }
                if (State == FragmentState.Started && target < State) { OnStop(); State = FragmentState.Created; }
                if (State == FragmentState.Created && target < State)
                {
                    OnDestroyView();
                    if (View != null) View.Parent?.RemoveView(View);
                    View = null;
                    OnDestroy();
                    OnDetach();
                    State = FragmentState.None;
                }
            }
        }
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int StyleNormal = 0, StyleNoTitle = 1, StyleNoFrame = 2, StyleNoInput = 3;
        public Dialog Dialog { get; private set; }
        public int Style { get; private set; }
        public int Theme { get; private set; }
        public void SetStyle(int style, int theme) { Style = style; Theme = theme; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
        public virtual int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();
        public virtual void Dismiss() { Dialog?.Dismiss(); FragmentManager?.BeginTransaction().Remove(this).Commit(); }

        internal override void MoveTo(int target)
        {
            // The dialog is made before the view, as Android does, so OnCreateView may set its title.
            if (State == FragmentState.None && target > State && ShowsDialog) Dialog = OnCreateDialog(null);
            base.MoveTo(target);
            if (State >= FragmentState.Started) Dialog?.Show();
            if (State == FragmentState.None) { Dialog?.Dismiss(); Dialog = null; }
        }
    }

    static class FragmentState { internal const int None = 0, Created = 1, Started = 2, Resumed = 3; }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly Fragment parent;
        readonly List<Fragment> fragments = new List<Fragment>();
        int state;

        internal FragmentManager(FragmentActivity activity, Fragment parent) { this.activity = activity; this.parent = parent; state = parent?.State ?? FragmentState.None; }

        // The fragments added, in order.
        public IList<Fragment> Fragments => fragments.AsReadOnly();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => fragments.FindLast(f => f.Id == id);

        internal void ForEach(Action<Fragment> action) { foreach (var f in fragments.ToArray()) action(f); }
        internal void ForEachMenuFragment(Action<Fragment> action)
        {
            foreach (var f in fragments.ToArray())
            {
                if (f.HasOptionsMenu && f.State >= FragmentState.Created) action(f);
                f.ChildFragmentManager.ForEachMenuFragment(action);
            }
        }

        internal void MoveTo(int target)
        {
            state = target;
            foreach (var f in fragments.ToArray()) f.MoveTo(target);
        }

        internal void AddFragment(Fragment fragment, int containerId, string tag)
        {
            fragment.Id = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.Activity = activity ?? parent?.Activity;
            fragment.ParentFragment = parent;
            fragment.FragmentManager = this;
            fragment.IsRemoving = false;
            fragment.Container = null;
            fragments.Add(fragment);
            fragment.MoveTo(state);
            // As Android: a fragment with a menu added to a resumed activity has the activity's options menu made again.
            if (state == FragmentState.Resumed && fragment.HasOptionsMenu) fragment.Activity?.InvalidateOptionsMenu();
        }

        internal void RemoveFragment(Fragment fragment)
        {
            if (!fragments.Remove(fragment)) return;
            fragment.IsRemoving = true;
            fragment.MoveTo(FragmentState.None);
        }

        internal List<Fragment> InContainer(int containerId) => fragments.FindAll(f => f.Id == containerId && containerId != 0);
    }

    // Carried out when committed (at once, as CommitNow would).
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.AddFragment(fragment, containerViewId, tag));
            return this;
        }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() =>
            {
                foreach (var old in manager.InContainer(containerViewId)) manager.RemoveFragment(old);
                manager.AddFragment(fragment, containerViewId, tag);
            });
            return this;
        }
        public FragmentTransaction Remove(Fragment fragment)
        {
            operations.Add(() => manager.RemoveFragment(fragment));
            return this;
        }
        /// <summary>
        /// Ignored, since there is no back stack here, so Back does not undo the transaction as it
        /// does on Android.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;
        public FragmentTransaction Show(Fragment fragment) { operations.Add(() => { if (fragment.View != null) fragment.View.Visibility = ViewStates.Visible; }); return this; }
        public FragmentTransaction Hide(Fragment fragment) { operations.Add(() => { if (fragment.View != null) fragment.View.Visibility = ViewStates.Gone; }); return this; }

        public int Commit()
        {
            foreach (var op in operations) op();
            operations.Clear();
            // Always 0 here; Android returns a negative number unless the transaction was added to
            // the back stack.
            return 0;
        }
    }

    // Pages of fragments for a ViewPager (the adapter gives the fragment for a position).
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm) { FragmentManager = fm; }
        /// <summary>
        /// The behavior argument is ignored; in AndroidX it decides whether pages other than the
        /// current one are capped at the started state.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fm, int behavior) : this(fm) { }
        protected FragmentManager FragmentManager { get; }
        public abstract Fragment GetItem(int position);
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // GetItem is called for every page instantiated here and a new fragment is added each
            // time; Android first looks for a fragment already added under this page's tag and
            // reattaches it.
            var fragment = GetItem(position);
            FragmentManager.BeginTransaction().Add(container.Id, fragment, $"android:switcher:{container.Id}:{position}").Commit();
            return fragment;
        }
    }

    public abstract class FragmentStatePagerAdapter : FragmentPagerAdapter
    {
        protected FragmentStatePagerAdapter(FragmentManager fm) : base(fm) { }
        protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) : base(fm) { }
    }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity
    {
        public ComponentActivity() { }
        protected ComponentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
