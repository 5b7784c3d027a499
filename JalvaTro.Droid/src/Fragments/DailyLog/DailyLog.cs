/*
 * Three MvvmCross fragments show the labour, material and other sections of a daily log, each
 * hosted in the content frame of the main view model's screen. Each calls the base view first,
 * then inflates its own bound layout and looks up its recycler view by id. Each then gives the
 * recycler bottom padding of one sixth of the display height and adds a vertical divider line
 * between rows. Only the "other" view replaces the recycler's adapter, handing it the activity,
 * the binding context and the view model's section.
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
    [Register("delta.mobile.droid.fragments.DailyLogLabourView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class LabourDailyLogView : BaseDailyLogView<LabourDailyLogViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate attaches the fragment's binding context to the layout, so the list's
            // item source and templates come from the layout's bindings. Passing null as the
            // parent means the returned view is not attached here.
            var view = this.BindingInflate(Resource.Layout.fragment_daily_log_labour, null);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.LabourListRecyclerView);
            // Top padding is 25 pixels, and the bottom padding scales with the screen: on a
            // display 1920 pixels tall, HeightPixels / 6 gives 320 pixels of empty space below the
            // last row.
            recyclerView.SetPadding(0, 25, 0, Resources.DisplayMetrics.HeightPixels / 6);
            var itemDecor = new DividerItemDecoration(this.Context, (int)Android.Widget.Orientation.Vertical);
            recyclerView.AddItemDecoration(itemDecor);

            return view;
        }
    }

    [Register("delta.mobile.droid.fragments.DailyLogMaterialView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class MaterialDailyLogView : BaseDailyLogView<MaterialDailyLogViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_daily_log_material, null);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.MaterialListRecyclerView);
            recyclerView.SetPadding(0, 25, 0, Resources.DisplayMetrics.HeightPixels / 6);
            var itemDecor = new DividerItemDecoration(this.Context, (int)Android.Widget.Orientation.Vertical);
            recyclerView.AddItemDecoration(itemDecor);

            return view;
        }
    }
    [Register("delta.mobile.droid.fragments.DailyLogOtherView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    public class OtherDailyLogView : BaseDailyLogView<OtherDailyLogViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_daily_log_other, null);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.OtherListRecyclerView);
            // The labour and material views keep the recycler's default binding adapter, but this
            // one installs OtherDailyLogAdapter. The BindingContext cast assumes the fragment's
            // context is the Android binding context type, and ViewModel.Section is read here, so
            // the view model must already be set.
            recyclerView.Adapter = new OtherDailyLogAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, ViewModel.Section);
            // Unlike the labour and material lists, this one has no top padding.
            recyclerView.SetPadding(0, 0, 0, Resources.DisplayMetrics.HeightPixels / 6);
            var itemDecor = new DividerItemDecoration(this.Context, (int)Android.Widget.Orientation.Vertical);
            recyclerView.AddItemDecoration(itemDecor);

            return view;
        }
    }
}
