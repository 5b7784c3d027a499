using Android.App;
using Android.Views;
using JalvaTro.Core.ViewModels;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Editor for a reaction to an "other" entry: a new entry that starts from the answered one's
    /// category, contractor and specification, saved on the date chosen through the date button.
    /// Handles rotation itself, so edits in progress are kept.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class OtherDetailReactView : BaseSectionSortedActivity<OtherDetailReactViewModel, OtherDailyLogViewModel>
    {
        protected override int LayoutResource => Resource.Layout.other_detail_react;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.detail_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            this.SetContentView(Resource.Layout.other_detail_react);

            AndroidX.AppCompat.App.AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            base.OnViewModelSet();
        }
    }
}
