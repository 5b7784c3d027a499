/*
 * A bound list view that measures itself at the full height of all its rows and then takes that
 * height in its layout parameters.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace JalvaTro.Droid.PlatformServices
{
    public class MvxNonScrollListView : MvxListView
    {
        public MvxNonScrollListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {

        }

        public MvxNonScrollListView(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs, adapter)
        {

        }

        protected MvxNonScrollListView(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }


        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // AT_MOST with a very large size lets the list measure every row. int.MaxValue >> 2,
            // which is 536870911, keeps the size within the 30 bits a MeasureSpec leaves beside
            // its mode bits.
            int expandSpec = MeasureSpec.MakeMeasureSpec(int.MaxValue >> 2,
                            MeasureSpecMode.AtMost);

            base.OnMeasure(widthMeasureSpec, expandSpec);

            ViewGroup.LayoutParams param = LayoutParameters;
            // The measured height is written back into the layout parameters so the parent lays
            // the list out at that full height.
            param.Height = MeasuredHeight;
        }
    }
}
