/*
 * Activity listing sync conflicts for SyncEntriesConflictsViewModel, with a menu item that
 * discards all changes. The layout and toolbar are set once the view model is attached, and both
 * the discard item and the back button are routed to view model commands.
 */
using Android;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using MvvmCross.Platforms.Android.Views;
using GalroVan.Core.ViewModels;
using Android.Content.PM;

namespace JalvaTro.Droid.Views
{
    /// <summary>
    /// Rotation, screen size and keyboard changes do not recreate the activity.
    /// </summary>
    [Activity(
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class SyncEntriesConflictsView : MvxActivity<SyncEntriesConflictsViewModel>
    {

        public Toolbar Toolbar { get; private set; }

        Android.Views.IMenuItem discardMenuItem;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.Sytalia_SyncEntriesConflicts_Layout);

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);

                // No up button is shown, so leaving the screen goes through the back button and
                // BackCommand.
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);

                SupportActionBar.SetHomeButtonEnabled(false);
            }

            base.OnViewModelSet();

        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.entries_conflict_action_options, menu);

            discardMenuItem = menu.FindItem(Resource.Id.discard_all);

            // The item's title comes from the view model's resource string, replacing the one in
            // the menu file.
            discardMenuItem.SetTitle(ViewModel.GetResourceString("sync_DropChangesOption"));

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            if (item.ItemId == Resource.Id.discard_all)
            {
                ViewModel.DiscardAllChangesCommand.Execute(null);
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The base method is not called, so the default back handling does not run and BackCommand
        /// alone decides what happens.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.BackCommand.Execute();
        }

    }
}
