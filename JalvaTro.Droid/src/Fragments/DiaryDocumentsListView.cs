/*
 * Lists a diary's documents in an MvvmCross RecyclerView activity, with header and item rows,
 * swipe-to-dismiss, and a floating action menu that adds a document of one of four types.
 * OnViewModelSet builds the screen: layout, toolbar titled from the view model, template selector,
 * dividers, swipe handling on the recycler's adapter, and the menu buttons. While resumed, the
 * activity listens to the view model's PropertyChanged. RefreshShow stops the pull-to-refresh
 * spinner, CanCreate shows or hides the add menu, and NotifyDataSetChanged makes the adapter
 * redraw every row.
 */
using System;
using MvvmCross.Platforms.Android.Views;
using Android.App;
using JalvaTro.Core.ViewModels;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using AndroidX.AppCompat.Widget;
using JalvaTro.Droid.Helper;
using Android.Content.PM;
using MvvmCross.DroidX;
using MvvmCross.DroidX.Material;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.OS;
using Android.Content;
using Clans.Fab;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using GalroVan.Data.Models;

namespace JalvaTro.Droid.Fragments
{
    /// <summary>
    /// Rotation and screen-size changes are handled in place, so the activity is not recreated when
    /// the device turns.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout)]
    public class DiaryDocumentsListView : MvxActivity<DiaryDocumentsListViewModel>
    {
        public Toolbar Toolbar { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Toolbar = FindViewById<Toolbar>(Resource.Id.my_toolbar);
        }

        /// <summary>
        /// The content view is set first so that the toolbar, recycler and buttons can be found.
        /// base.OnViewModelSet runs only after all wiring is done.
        /// </summary>
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.activity_diary_documents);
            var toolbar = FindViewById<Toolbar>(Resource.Id.my_toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                toolbar.Title = ViewModel.ViewTitle;
            }
            var mvxRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recycler_view);
            // Chooses the header or the normal row layout for each item.
            mvxRecyclerView.ItemTemplateSelector = new DocumentTypeTemplateSelector();
            var itemDecoration = new DividerItemDecoration(this, DividerItemDecoration.Vertical);
            mvxRecyclerView.AddItemDecoration(itemDecoration);

            // Swipes on rows go through Swipe2DismissTouchHelperCallback, which gets the adapter
            // the recycler holds at this point.
            var callback = new Swipe2DismissTouchHelperCallback(mvxRecyclerView.Adapter);
            var ith = new ItemTouchHelper(callback);
            ith.AttachToRecyclerView(mvxRecyclerView);

            SetFabMenu();
            base.OnViewModelSet();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
           switch(item.ItemId)
            {
                case Android.Resource.Id.Home:
                {
                    // The up arrow closes the screen through the view model, not through back
                    // navigation.
                    ViewModel.CloseCommand.Execute();
                }
                break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Each property is handled separately and returns early; names other than the three below
        /// are ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.RefreshShow))
            {
                // Only turns the spinner off; starting it is left to the layout's own refresh
                // handling.
                FindViewById<MvxSwipeRefreshLayout>(Resource.Id.refresher).Refreshing = false;
                return;
            }
            if (e.PropertyName == nameof(ViewModel.CanCreate))
            {
                var addButton = FindViewById<View>(Resource.Id.fab_menu);
                if (ViewModel.CanCreate)
                {
                    addButton.Visibility = ViewStates.Visible;
                } 
                else
                {
                    // Gone removes the whole floating menu from the layout, so it takes no space
                    // when creating is not allowed.
                    addButton.Visibility = ViewStates.Gone;
                }
                return;
            }
            // NotifyDataSetChanged is used as a signal name, not for a value. The adapter is cast
            // down to the RecyclerView adapter to call its full refresh.
            if (e.PropertyName == nameof(ViewModel.NotifyDataSetChanged))
            {
                var m = FindViewById<MvxRecyclerView>(Resource.Id.recycler_view);

#pragma warning disable CS0618 // Type or member is obsolete
                ((RecyclerView.Adapter)(MvxRecyclerAdapter)m.Adapter).NotifyDataSetChanged();
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        /// <summary>
        /// Each of the four buttons gets a localized label and a click handler. The handler passes
        /// its DocumentType to AddDiaryDocumentCommand and closes the menu with animation once the
        /// command has finished.
        /// </summary>
        void SetFabMenu()
        {
            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_basic_document).LabelText = ViewModel.GetResourceString("diaryDocumentType_BasicDocument");
            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_project_document).LabelText = ViewModel.GetResourceString("diaryDocumentType_ProjectDocumentation");
            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_test_and_measurement).LabelText = ViewModel.GetResourceString("diaryDocumentType_TestAndMeasurement");
            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_other).LabelText = ViewModel.GetResourceString("diaryDocumentType_Other");

            var fab = FindViewById<FloatingActionMenu>(Resource.Id.fab_menu);
            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_basic_document).Click += async (s, e) => {
                await ViewModel.AddDiaryDocumentCommand.ExecuteAsync(DocumentType.BasicDocument);
                fab.Close(true);
            };

            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_project_document).Click += async (s, e) => {
                await ViewModel.AddDiaryDocumentCommand.ExecuteAsync(DocumentType.ProjectDocumentation);
                fab.Close(true);
            };

            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_test_and_measurement).Click += async (s, e) => {
                await ViewModel.AddDiaryDocumentCommand.ExecuteAsync(DocumentType.TestAndMeasurement);
                fab.Close(true);
            };

            FindViewById<FloatingActionButton>(Resource.Id.fab_diary_other).Click += async (s, e) => {
                await ViewModel.AddDiaryDocumentCommand.ExecuteAsync(DocumentType.Other);
                fab.Close(true);
            };
        }

        protected override void OnResume()
        {
            // Subscribed only while resumed, so property changes during pause are not applied to
            // the views.
            ViewModel.PropertyChanged += OnPropertyChanged;
            base.OnResume();
        }

        protected override void OnPause()
        {
            ViewModel.PropertyChanged -= OnPropertyChanged;
            base.OnPause();
        }

        /// <summary>
        /// The layout resource id itself serves as the view type, so GetItemLayoutId just returns
        /// it unchanged.
        /// </summary>
        public class DocumentTypeTemplateSelector : MvxTemplateSelector<DiaryDocumentViewItem>
        {
            public override int GetItemLayoutId(int fromViewType)
            {
                return fromViewType;
            }

            protected override int SelectItemViewType(DiaryDocumentViewItem dataContext)
            {
                // Header items get the header layout; every other item gets the document row.
                if (dataContext.IsHeaderViewItem)
                {
                    return Resource.Layout.diary_documents_item_header;
                }
                return Resource.Layout.diary_documents_item;
            }
        }

        /// <summary>
        /// Turns Android clicks into a .NET event, raised with the listener as sender and null
        /// arguments.
        /// </summary>
        class FabMenuClickListener : Java.Lang.Object, View.IOnClickListener
        {
            public void OnClick(View v)
            {
                OnClickEvent(this, null);
            }
            public event EventHandler OnClickEvent;
        }

    }
}
