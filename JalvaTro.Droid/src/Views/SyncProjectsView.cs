using Android.App;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using MvvmCross.Platforms.Android.Views;
using GalroVan.Core.ViewModels;
using Android.Content.PM;

namespace JalvaTro.Droid.Views
{
    /// <summary>
    /// Progress of the synchronization of the projects picked in the project list: the current
    /// diary, section and entry with their percentages, and buttons to skip the current project or
    /// cancel. Back goes through the view model, which cancels the run and closes the screen.
    /// </summary>
    [Activity(
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class SyncProjectsView : MvxActivity<SyncProjectsViewModel>
    {

        public Toolbar Toolbar { get; private set; }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.activity_sync_projects);

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (Toolbar != null)
            {
                SetSupportActionBar(Toolbar);

                // Up is hidden; leaving the screen only happens through BackCommand.
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);

                SupportActionBar.SetHomeButtonEnabled(false);

                SupportActionBar.Title = ViewModel.GetResourceString("sync_DoSync");
            }

            base.OnViewModelSet();
        }

        public override void OnBackPressed()
        {
            // The base is not called; the view model cancels the run and closes the screen.
            ViewModel.BackCommand.Execute();
        }
    }
}
