/*
 * Weather detail screen is an activity on the shared section-sorted base, typed by the weather
 * detail and weather daily-log view models. It supplies its layout, adds the save toolbar menu and
 * sets its content view when the view model is attached.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using AndroidX.AppCompat.Content.Res;
using JalvaTro.Core.ViewModels;
using Google.Android.Material.FloatingActionButton;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Plugin.CurrentActivity;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Without ConfigurationChanges, as the material detail view declares, this activity is
    /// recreated by Android on rotation.
    /// </summary>
    [Activity]
    public class WeatherDetailView : BaseSectionSortedActivity<WeatherDetailViewModel, WeatherDailyLogViewModel>
    {
        protected override int LayoutResource => Resource.Layout.weatherdetail_view;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.save_toolbar, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            // The layout set here matches LayoutResource, so the base's view setup finds the same
            // views.
            this.SetContentView(Resource.Layout.weatherdetail_view);

            AndroidX.AppCompat.App.AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            base.OnViewModelSet();
        }
    }
}
