using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JalvaTro.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Fragment listing weather entries of the daily log; same layout rules as the labour list. The
    /// Register name is the Java class name Android uses to recreate the fragment.
    /// </summary>
    [Register("delta.mobile.droid.fragments.DailyLogWeatherView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class WeatherDailyLogView : BaseDailyLogView<WeatherDailyLogViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_daily_log_weather, null);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.WeatherListRecyclerView);
            recyclerView.SetPadding(0, 25, 0, Resources.DisplayMetrics.HeightPixels / 6);
            var itemDecor = new DividerItemDecoration(this.Context, (int)Orientation.Vertical);
            recyclerView.AddItemDecoration(itemDecor);

            return view;
        }
    }
}
