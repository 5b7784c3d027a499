// Stand-in for Syncfusion.Xamarin.Buttons.Android (Syncfusion.Android.Buttons): a segmented control that holds its
// look and items; choosing a segment (SelectedIndex) raises SelectionChanged.
using System;
using System.Collections;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;

namespace Syncfusion.Android.Buttons
{
    public enum SegmentDisplayMode { Text = 0, Image = 1, ImageWithText = 2 }

    /// <summary>
    /// Nothing is drawn and no segment can be tapped, so SelectionChanged fires only when code sets
    /// SelectedIndex. The Syncfusion control shows the segments and raises the event when one is
    /// tapped.
    /// </summary>
    public class SfSegmentedControl : FrameLayout
    {
        int selectedIndex = -1;
        public SfSegmentedControl(Context context) : base(context) { }
        protected SfSegmentedControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public IEnumerable ItemsSource { get; set; }
        public int SelectedIndex
        {
            get => selectedIndex;
            set { if (value == selectedIndex) return; selectedIndex = value; SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value)); }
        }
        public SegmentDisplayMode DisplayMode { get; set; }
        public int VisibleSegmentsCount { get; set; }
        public double SegmentHeight { get; set; }
        public float CornerRadius { get; set; }
        public float FontSize { get; set; }
        public Color FontColor { get; set; }
        public Color SelectionTextColor { get; set; }
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public Color SegmentBackgroundColor { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }
    }

    public class SelectionIndicatorSettings : Java.Lang.Object
    {
        public Color Color { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index) { Index = index; }
        public int Index { get; }
    }
}
