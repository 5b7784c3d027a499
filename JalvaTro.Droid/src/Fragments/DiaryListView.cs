/*
 * Shows the diary list as a fragment in the main activity's content frame, with a search action in
 * the menu and its own back behaviour. OnCreateView inflates the bound layout and turns on the
 * options menu. OnCreateOptionsMenu wires the SearchView so that a submitted query, or one cleared
 * to empty, is written to the view model's SearchString. While resumed, the fragment titles the
 * collapsing toolbar and stops the refresh spinner when RefreshShow changes. Back navigates to the
 * projects list or to home, depending on NavigateFromProjectList.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using GalroVan.Core;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Activities;
using Java.Lang;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX;
using MvvmCross.DroidX.Material;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace JalvaTro.Droid.Fragments
{
    /// <summary>
    /// Replaces whatever is in content_frame without adding a back stack entry, so back goes
    /// through OnBackPressed instead.
    /// </summary>
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_frame,
        AddToBackStack = false
    )]
    [Register("DiaryListView")]
    public class DiaryListView
        : BaseFragment<DiaryListViewModel>,
         IBackButtonListener
    {
        protected override int FragmentId => Resource.Layout.diary_list_view;

        public DiaryListView()
        {
        }

        /// <summary>
        /// Used by the Android runtime when it recreates the managed wrapper for an existing Java
        /// instance.
        /// </summary>
        protected DiaryListView(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.diary_list_view, null);
            // Without this flag, OnCreateOptionsMenu is not called and the search action never
            // appears.
            HasOptionsMenu = true;
            return view;
        }

        public override void OnViewModelSet()
        {
            base.OnViewModelSet();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.diary_list_menu, menu);
            var itemView = menu.FindItem(Resource.Id.action_search).ActionView;
            // The menu's action view is cast to the AppCompat SearchView through JNI, because it
            // arrives as a plain Java object.
            var actualSearchView = itemView.JavaCast<SearchView>();
            actualSearchView.QueryTextSubmit += (object sender, SearchView.QueryTextSubmitEventArgs args) =>
            {
                ViewModel.SearchString = actualSearchView.Query;
            };
            actualSearchView.QueryTextChange += (object sender, SearchView.QueryTextChangeEventArgs args) =>
            {
                // Ordinary typing does not filter; only an emptied box is pushed at once, while
                // other text waits for submit.
                if (actualSearchView.Query.Equals(""))
                {
                    ViewModel.SearchString = actualSearchView.Query;
                }
            };
            // Starts collapsed to its icon.
            actualSearchView.Iconified = true;
            base.OnCreateOptionsMenu(menu, inflater);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.RefreshShow))
            {
                this.View.FindViewById<MvxSwipeRefreshLayout>(Resource.Id.refresher).Refreshing = false;
                return;
            }
        }

        public override void OnResume()
        {
            (Activity as MainActivity).CollapsingToolbar.Title = ViewModel["diary_SelectDiary"];
            ViewModel.PropertyChanged += OnPropertyChanged;
            base.OnResume();
        }

        public override void OnPause()
        {
            ViewModel.PropertyChanged -= OnPropertyChanged;
            base.OnPause();
        }

        /// <summary>
        /// Navigates back to the screen that opened the list: projects when NavigateFromProjectList
        /// is set, home otherwise.
        /// </summary>
        public async Task OnBackPressed()
        {
            if (ViewModel.NavigateFromProjectList)
            {
                await Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<ProjectsListViewModel>();
            }
            else
            {
                await Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<HomeViewModel>();
            }
        }
    }
}
