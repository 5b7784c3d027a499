/*
 * Shows a labour entry's sync comparison as a bound recycler list. The fragment goes into the
 * sync_entries_conflicts_frame of the sync entries conflicts screen and is added to the back
 * stack. On back it closes its view model through the view model's navigationService.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using System.Threading.Tasks;

namespace JalvaTro.Droid.Fragments
{
    [Register(nameof(LabourSyncCompareEntryView))]
    [MvxFragmentPresentation(
        typeof(SyncEntriesConflictsViewModel),
        Resource.Id.sync_entries_conflicts_frame,
        addToBackStack: true)]
    public class LabourSyncCompareEntryView : MvxFragment<LabourSyncCompareEntryViewModel>, IBackButtonListener
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the base call so this fragment takes part in the options-menu callbacks.
            base.HasOptionsMenu = true;

            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.labour_sync_compare_entey_view, null);

            var recycleView = view.FindViewById<MvvmCross.DroidX.RecyclerView.MvxRecyclerView>(Resource.Id.LabourSyncCompareEntryRecyclerview);
            // Bottom padding is one sixth of the screen height, for example 320 px on a 1920 px
            // screen.
            recycleView.SetPadding(0, 0, 0, Resources.DisplayMetrics.HeightPixels / 6);

            var dividerItemDecoration = new DividerItemDecoration(this.Context, DividerItemDecoration.Vertical);
            // Draws a divider line between consecutive vertical rows.
            recycleView.AddItemDecoration(dividerItemDecoration);
            return view;
        }

        public async Task OnBackPressed()
        {
            // The close is awaited so the caller's task finishes after navigation does.
            await this.ViewModel.navigationService.Close(ViewModel, default);
        }
    }
}
