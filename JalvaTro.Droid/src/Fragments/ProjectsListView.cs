/*
 * Project list screen in MainViewModel's content frame, bound to ProjectsListViewModel, with
 * search, pull-to-refresh and a multi-select action mode. OnCreateView inflates the bound layout
 * and attaches ProjectListAdapter, and OnCreateOptionsMenu connects the toolbar search view to the
 * view model's SearchString. While resumed, view-model property changes drive the UI: RefreshShow
 * stops the refresh spinner, MultiselectMode starts or finishes the action mode, and SelectedCount
 * updates its counter. A back press navigates to HomeViewModel.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ViewModels;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using GalroVan.Core.Classes;
using GalroVan.Core.ViewModels;
using GalroVan.Core.ViewModels.Projects;
using JalvaTro.Core;
using JalvaTro.Droid.Activities;


namespace JalvaTro.Droid.Fragments
{
    [Register("ProjectsListView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, AddToBackStack = false)]
    public class ProjectsListView : BaseFragment<ProjectsListViewModel>, IBackButtonListener
    {
        /// <summary>
        /// Action mode opened when multi-select turns on, kept so it can be finished and its
        /// counter updated later.
        /// </summary>
        ActionMode mActionMode;
        protected override int FragmentId 
        { 
            get => Resource.Layout.fragment_projects_list;
        }

        public ProjectsListView()
        {

        }

        protected ProjectsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The base call's result is not used; this bound inflation with no parent supplies the
            // returned view.
            View view = this.BindingInflate(Resource.Layout.fragment_projects_list, null);

            // The adapter shares this fragment's binding context, so its rows bind against the
            // same data context.
            view.FindViewById<MvxRecyclerView>(Resource.Id.recyclerview).Adapter =
               new ProjectListAdapter(Activity, (IMvxAndroidBindingContext)BindingContext);

            Activity.Title = "Sytalia";
            HasOptionsMenu = true;

            return view;
        }



        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.common_menu, menu);
            var searchItemView = menu.FindItem(Resource.Id.menu_search);
            
            var searchView = searchItemView.ActionView;

            var actualSearchView = searchView.JavaCast<SearchView>();

            // Submitting applies the query and hides the keyboard; the cast gives null when the
            // host is not MainActivity, and then the keyboard step is skipped.
            actualSearchView.QueryTextSubmit += (sender, args) =>
            {
                ViewModel.SearchString = actualSearchView.Query;

                ((Activity as MainActivity))?.HideSoftKeyboard();
            };

            actualSearchView.QueryTextChange += (sender, args) =>
            {
                // Typing alone does not update the view model; only a cleared query is pushed, so
                // emptying the field resets SearchString without a submit.
                if (actualSearchView.Query.Equals(""))
                {
                    ViewModel.SearchString = actualSearchView.Query;
                }
            };

            // The search view starts collapsed to its icon.
            actualSearchView.Iconified = true;

            base.OnCreateOptionsMenu(menu, inflater);
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RefreshShow")
            {
                // Refreshing is set to false on every RefreshShow change, whatever the property's
                // new value is.
                var view = this.View.FindViewById<MvvmCross.DroidX.MvxSwipeRefreshLayout>(Resource.Id.swiperefresh);

                view.Refreshing = false;                
            }
            else if (e.PropertyName == "MultiselectMode")
            {                
                if (ViewModel.MultiselectMode)
                {
                    // The callback receives the view model so its actions work on it, and the done
                    // item's title is localized right after the mode starts.
                    mActionMode = (Activity as Android.App.Activity).StartActionMode(new ProjectListViewActionModeCallback(ViewModel), ActionModeType.Primary);
                    mActionMode.Menu.FindItem(Resource.Id.action_done).SetTitle(ViewModel.GetResourceString("sync_DoSync"));
                }
                else
                {
                    if (mActionMode != null)
                    {                        
                        mActionMode.Finish();
                    }
                }
            }
            else if (e.PropertyName == "SelectedCount")
            {
                // Counter shows selected over total among the filtered projects, recomputed from
                // the Selected flags; for example, 2 selected of 5 gives "2/5".
                mActionMode.Menu.FindItem(Resource.Id.count).SetTitle($"{ViewModel.FilteredProjects.Where(p => p.Selected).Count()}/{ViewModel.FilteredProjects.Count}");
            }
        }

        public override void OnResume()
        {
            (Activity as MainActivity).CollapsingToolbar.Title = ViewModel["project_SelectProject"];

            // The handler is attached only between OnResume and OnPause.
            ViewModel.PropertyChanged += OnPropertyChanged;
            base.OnResume();
        }

        public override void OnPause()
        {
            ViewModel.PropertyChanged -= OnPropertyChanged;
            base.OnPause();
        }

        /// <summary>
        /// A back press navigates to HomeViewModel; the presentation attribute keeps this fragment
        /// off the back stack.
        /// </summary>
        public async Task OnBackPressed()
        {
            await ViewModel.navigationService.Navigate<HomeViewModel>();
        }
    }
}
