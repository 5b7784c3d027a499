/*
 * Material detail screen is an activity that builds on the shared section-sorted base, typed by
 * the detail view model and the material daily-log view model. It supplies its layout, adds the
 * save toolbar menu and sets its content view when the view model is attached.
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
    /// Declaring screen size and orientation changes means the activity is not recreated on
    /// rotation, so the bound view model and entered values stay in place.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MaterialDetailView : BaseSectionSortedActivity<MaterialDetailViewModel, MaterialDailyLogViewModel>
    {
        protected override int LayoutResource => Resource.Layout.fragment_daily_log_material_detail;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.save_toolbar, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            // The same layout as LayoutResource is set here, before the base runs, so the base's
            // own view setup finds the inflated views.
            this.SetContentView(Resource.Layout.fragment_daily_log_material_detail);

            // This is a process-wide AppCompat switch that lets vector drawables from resources be
            // used in views; it is set before base.OnViewModelSet runs.
            AndroidX.AppCompat.App.AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            base.OnViewModelSet();
        }
    }
}
