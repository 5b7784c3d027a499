/*
 * Shows the copy-day-sections dialog. It inflates the bound layout, sets the title from the core
 * string resources, and builds a three-segment text selector in code. The selector is added to the
 * segmentedControlLayout placeholder. Its items come from the view model's ByAuthorSringList. A
 * selection writes the segment index, cast to CopyEntriesAuthorOption, into AuthorFilter, so the
 * list order must follow the enum's numeric values.
 */
using System;
using JalvaTro.Core.ViewModels;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace JalvaTro.Droid.Fragments
{
    [Register(nameof(CopyDaySectionsView))]
    [MvxDialogFragmentPresentationAttribute]
    public class CopyDaySectionsView : BaseDialogFragment<CopyDaySectionsViewModel>
    {
        public CopyDaySectionsView()
        {
        }

        protected CopyDaySectionsView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.alert_dialog_copy_day_sections_view, null);

            this.SetStyle(global::AndroidX.Fragment.App.DialogFragment.StyleNoFrame, 0);
            this.Dialog.SetTitle(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("dailyLog_CopyDaySectionsTitle"));

            Syncfusion.Android.Buttons.SfSegmentedControl segmenetedControl = new Syncfusion.Android.Buttons.SfSegmentedControl(this.Context);
            // -1 is MATCH_PARENT for both width and height, so the control fills its placeholder.
            segmenetedControl.LayoutParameters = new ViewGroup.LayoutParams(-1, -1);
            segmenetedControl.SelectionTextColor = Android.Graphics.Color.White;
            segmenetedControl.BackColor = Android.Graphics.Color.Transparent;
            segmenetedControl.SegmentHeight = 40;
            segmenetedControl.CornerRadius = 40;
            segmenetedControl.BorderColor = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this.Context, Resource.Color.colorPrimary));
            segmenetedControl.FontColor = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this.Context, Resource.Color.segmented_control_font));
            segmenetedControl.SegmentBackgroundColor = Android.Graphics.Color.Transparent;
            // All three segments are shown at once without scrolling.
            segmenetedControl.VisibleSegmentsCount = 3;
            segmenetedControl.DisplayMode = Syncfusion.Android.Buttons.SegmentDisplayMode.Text;
            segmenetedControl.FontSize = 13;
            // Read once while the view is created, so ViewModel must already be set here.
            segmenetedControl.ItemsSource = this.ViewModel.ByAuthorSringList;
            Syncfusion.Android.Buttons.SelectionIndicatorSettings selectionSettings = new Syncfusion.Android.Buttons.SelectionIndicatorSettings();
            selectionSettings.Color = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this.Context, Resource.Color.colorPrimary));
            segmenetedControl.SelectionIndicatorSettings = selectionSettings;

            // The index maps straight to the enum by value. For example, tapping the first segment
            // (index 0) sets AuthorFilter to the option whose value is 0.
            segmenetedControl.SelectionChanged += (sender, e) => { ViewModel.AuthorFilter = (Data.Classes.CopyEntriesAuthorOption)e.Index; };

            RelativeLayout viewgroup = view.FindViewById<RelativeLayout>(Resource.Id.segmentedControlLayout);
            // The layout must contain segmentedControlLayout. Otherwise viewgroup is null and
            // AddView throws.
            viewgroup.AddView(segmenetedControl);

            return view;
        }

        /// <summary>
        /// Same layout that OnCreateView inflates directly.
        /// </summary>
        protected override int FragmentId => Resource.Layout.alert_dialog_copy_day_sections_view;
    }
}
