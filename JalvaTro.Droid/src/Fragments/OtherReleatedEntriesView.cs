/*
 * Activity showing related "other" entries from the view model, using the layout named by
 * LayoutResource. OnCreate adds a custom divider to the list of original entries after the base
 * has set up the view.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using JalvaTro.Core;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace JalvaTro.Droid.Fragments
{
    [Activity]
    public class OtherReleatedEntriesView : BaseView<OtherReleatedEntriesViewModel>
    {
        protected override int LayoutResource => Resource.Layout.other_entries_view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Only this list gets a divider; any other list in the layout keeps no decoration.
            var originalList = FindViewById<RecyclerView>(Resource.Id.list_other_original_entries);
            DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(_view.Context, DividerItemDecoration.Vertical);
            dividerItemDecoration.Drawable = GetDrawable(Resource.Drawable.divider);
            originalList.AddItemDecoration(dividerItemDecoration);
        }
    }
}
