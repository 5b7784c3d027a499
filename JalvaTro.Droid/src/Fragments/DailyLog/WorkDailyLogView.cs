/*
 * Work section of the daily log is a fragment shown in the main view model's content frame. After
 * the base view runs, it inflates the bound work layout and finds the recycler view. It installs
 * WorkDailyLogAdapter with the activity, the binding context and the view model's section. It then
 * pads the list and adds vertical dividers, in the same way as the labour, material and other
 * daily-log fragments.
 */
using Android.Content;
using Android.Content.Res;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using JalvaTro.Core;
using JalvaTro.Core.ViewModels;
using Java.IO;
using Java.Util;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Plugin.CurrentActivity;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Serilog;
using SQLite;
using System.IO;
using static Android.Content.Res.Resources;
using File = System.IO.File;
using R = Android.Resource;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    [Register("delta.mobile.droid.fragments.DailyLogWorkView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class WorkDailyLogView : BaseDailyLogView<WorkDailyLogViewModel>
    {
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_daily_log_work, null);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.DailyLogListRecyclerView);
            // The adapter is created with ViewModel.Section, so the view model must be set before
            // OnCreateView. The cast requires the fragment's BindingContext to be the Android
            // binding context type.
            recyclerView.Adapter = new WorkDailyLogAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, ViewModel.Section);
            // Padding is 25 pixels on top and one sixth of the display height below, for example
            // 320 pixels on a screen 1920 pixels tall.
            recyclerView.SetPadding(0, 25, 0, Resources.DisplayMetrics.HeightPixels / 6);
            var itemDecor = new DividerItemDecoration(this.Context, (int)Android.Widget.Orientation.Vertical);
            recyclerView.AddItemDecoration(itemDecor);

            return view;

        }
    }
}
