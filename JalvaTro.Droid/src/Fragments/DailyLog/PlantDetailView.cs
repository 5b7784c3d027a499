using Android.App;
using Android.Views;
using JalvaTro.Core.ViewModels;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Plant detail editor under the plant daily log view model; handles rotation itself, so it is
    /// not recreated and edits in progress are kept.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class PlantDetailView : BaseSectionSortedActivity<PlantDetailViewModel, PlantDailyLogViewModel>
    {
        protected override int LayoutResource => Resource.Layout.fragment_daily_log_plant_detail;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.save_toolbar, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            // The same layout as LayoutResource; it must be set before the base sorts the fields.
            this.SetContentView(Resource.Layout.fragment_daily_log_plant_detail);

            AndroidX.AppCompat.App.AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            base.OnViewModelSet();
        }
    }
}
