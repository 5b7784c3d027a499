/*
 * Row view for a structure node, made of a one-line label, a count text and an icon, all placed by
 * hand. OnMeasure measures the children at fixed density-scaled sizes, and OnLayout places them
 * left to right from the row's width. ImageViewExt keeps exactly the size it is measured with.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;

namespace JalvaTro.Droid.Views.StructureNode
{
    public class NodeImageView : RelativeLayout
    {
        TextView label1, count;
        ImageViewExt icon;

        public NodeImageView(Context context) : base(context)
        {
            label1 = new TextView(context);
            label1.SetTextColor(Color.Black);
            label1.SetLines(1);
            // Long labels stay on one line and end with an ellipsis.
            label1.Ellipsize = TextUtils.TruncateAt.End;
            count = new TextView(context);
            count.SetTextColor(Color.Black);
            icon = new ImageViewExt(context);
            icon.SetImageResource(Resource.Drawable.Icon);
            AddView(label1);
            AddView(count);
            AddView(icon);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            float density = Resources.DisplayMetrics.Density;
            // Both sizes are density-independent: 40 and 45 dp, scaled by the screen density.
            int lbl_count_width = (int)(40 * density);
            int height = (int)(45 * density);
            int width = System.Math.Abs(widthMeasureSpec - lbl_count_width);
            label1.SetMinimumHeight(height);
            label1.SetMinimumWidth(width);
            count.SetMinimumHeight(height);
            count.SetMinimumWidth(width);
            icon.SetMinimumHeight(height);
            icon.SetMinimumWidth(lbl_count_width);
            icon.Measure(lbl_count_width, height);
            label1.Measure(width, height);
            count.Measure(width, height);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            float density = Resources.DisplayMetrics.Density;
            int lbl_count_width = (int)(40 * density);
            int height = (int)(45 * density);
            // With density 2 and Width 600, the label spans 0 to 440, the count 470 to 500 and the
            // icon 500 to 530, each 90 px tall.
            label1.Layout(0, 0, Width - (2 * lbl_count_width), height);
            count.Layout(Width - (2 * lbl_count_width) + (int)(15 * density), 0, Width - (2 * lbl_count_width) + (2 * (int)(15 * density)), height);
            icon.Layout(Width - (2 * lbl_count_width) + (2 * (int)(15 * density)), 0, Width - (2 * lbl_count_width) + (3 * (int)(15 * density)), height);
        }
    }

    /// <summary>
    /// ImageView that centres its image inside the box it is given.
    /// </summary>
    class ImageViewExt : ImageView
    {
        public ImageViewExt(Context context) : base(context)
        {
            SetScaleType(ScaleType.CenterInside);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // The values passed in are stored as the measured size, so the icon takes exactly the
            // numbers NodeImageView hands to Measure.
            SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
        }
    }
}
