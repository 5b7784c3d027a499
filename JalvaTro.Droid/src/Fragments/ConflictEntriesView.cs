/*
 * Shows sync conflict entries in a list with a different row layout for each item type, under a
 * toolbar whose close icon runs the view model's back command. OnViewModelSet inflates the layout
 * and then sets up the list and the toolbar, so it relies on the view model already being
 * attached. The nested EntryTemplateSelector maps each item to a layout resource id and uses that
 * id as the RecyclerView view type, so the two selector methods must stay consistent. If reading
 * the title throws, the error is reported to App Center Crashes instead of stopping the activity.
 */
using System;
using Android.App;
using Android.OS;
using MvvmCross.Platforms.Android.Views;
using JalvaTro.Core.ViewModels;
using AndroidX.RecyclerView.Widget;
using JalvaTro.Core.ViewModels.Sync;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.Bindings;
using Microsoft.AppCenter.Crashes;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Commands;
using JalvaTro.Core;

namespace JalvaTro.Droid.Fragments
{
    [Activity]
    public class ConflictEntriesView : MvxActivity<ConflictEntriesViewModel>
    {
        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.sync_conflicts);

            // The list is a bound MvxRecyclerView, so its rows are created through the template
            // selector set below rather than a hand-written adapter.
            var list = FindViewById<MvxRecyclerView>(Resource.Id.rvEntriesList);
            DividerItemDecoration dividerItemDecoration =
                new DividerItemDecoration(this, DividerItemDecoration.Vertical);
            list.AddItemDecoration(dividerItemDecoration);
            list.ItemTemplateSelector = new EntryTemplateSelector();

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            // Toolbar setup is skipped entirely when the layout has no toolbar, and the activity
            // then keeps its default action bar.
            if (toolbar != null)
            {
                this.SetSupportActionBar(toolbar);
                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                this.SupportActionBar.SetHomeButtonEnabled(true);
                this.SupportActionBar.SetHomeAsUpIndicator(Android.Resource.Drawable.IcMenuCloseClearCancel);
                try
                {
                    // Any exception from this assignment is caught and reported, and the screen
                    // keeps its default title.
                    this.SupportActionBar.Title = ViewModel.ViewTitle;
                }
                catch(Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the close icon in the toolbar; the back command runs first, and the base
            // handler still gets the item afterwards.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // BACK
                ViewModel.BackCommand.Execute();
            }

            return base.OnOptionsItemSelected(item);
        }

        public class EntryTemplateSelector : MvxTemplateSelector<object>
        {
            /// <summary>
            /// The view type returned by SelectItemViewType is already a layout id, so it is passed
            /// through unchanged.
            /// </summary>
            public override int GetItemLayoutId(int fromViewType)
            {
                return fromViewType;
            }

            /// <summary>
            /// Checks run in order and the first matching type wins, so a class that matches more
            /// than one check gets the earlier layout.
            /// </summary>
            protected override int SelectItemViewType(object dataContext)
            {
                if (dataContext is ConflictEntriesDateHeaderTitle)
                    return Resource.Layout.sync_conflicts_header_header;
                if (dataContext is ConflictEntriesSectionHeaderTitle)
                    return Resource.Layout.sync_conflicts_section_header;
                if (dataContext is LabourEntryViewItem)
                    return Resource.Layout.sync_conflicts_entry_labour;
                if (dataContext is PlantEntryViewItem)
                    return Resource.Layout.sync_conflicts_entry_plant;
                if (dataContext is WorkEntryViewItem)
                    return Resource.Layout.sync_conflicts_entry_work;
                if (dataContext is OtherEntryViewItem)
                    return Resource.Layout.sync_conflicts_entry_other;

                // Any unrecognised item type falls back to the date header layout instead of
                // failing.
                return Resource.Layout.sync_conflicts_header_header;
            }
        }
    }
}
