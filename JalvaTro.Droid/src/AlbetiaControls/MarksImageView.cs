/*
 * Image view that paints marker icons over its image. Marks are stored in pixels of the source
 * image, so every draw maps them to view pixels through the ratio of SourceImageWidth to the
 * canvas width and stamps a fixed-size marker at each one. The collection and source size are set
 * by the owner; the view only reads them.
 */
using System;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using GalroVan.Data.Models;

namespace JalvaTro.Droid.AlbetiaControls
{
    public class MarksImageView : Android.Widget.ImageView
    {

        private static readonly int InvalidPointerId = -1;

        /// <summary>
        /// Pixel size of the displayed source image, which marks' coordinates refer to; only the
        /// width is used for scaling.
        /// </summary>
        public int SourceImageHeight;
        public int SourceImageWidth;
        
        public ObservableCollection<IDrawingMark> Marks;

        private Android.Graphics.Bitmap MarkImage;

        int LeftMarkImageCalibration = 37;
        int TopMarkImageCalibration = 100;

        int MarkImageWidth = 75;
        int MarkImageHeight = 100;

        private float ScaleFactor = 1.0f;
        public MarksImageView(Context context) 
          : base(context, null, 0)
        {
            MarkImage = BitmapFactory.DecodeResource(Resources,Resource.Drawable.mapmarker);
            Marks = new ObservableCollection<IDrawingMark>();
        }

        public MarksImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        { 
            MarkImage = BitmapFactory.DecodeResource(Resources,Resource.Drawable.mapmarker);
            Marks = new ObservableCollection<IDrawingMark>();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            canvas.Save();


            // Source pixels per view pixel, e.g. a 2000-px-wide source on a 1000-px canvas gives
            // 2, so a mark at Left 600 is drawn from x 300 - 37.
            ScaleFactor = (float)this.SourceImageWidth / (float)canvas.Width;

            if (Marks.Count > 0)
            {
                Bitmap mark;

                try
                {
                    // Markers keep a fixed 75x100 size whatever the image scale; if scaling
                    // throws, another drawable is loaded and used.
                    mark = Bitmap.CreateScaledBitmap(MarkImage, MarkImageWidth, MarkImageHeight, true);
                }
                catch (Exception)
                {
                    MarkImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Photo_Resized);
                    mark = Bitmap.CreateScaledBitmap(MarkImage, MarkImageWidth, MarkImageHeight, true);
                }

                foreach (var itm in Marks)
                {
                    // Subtracting the calibration puts the marker's point on the mark's mapped
                    // position.
                    canvas.DrawBitmap(mark, itm.Left / ScaleFactor - LeftMarkImageCalibration, itm.Top / ScaleFactor - TopMarkImageCalibration, null);
                }
                mark.Recycle();
                mark.Dispose();
                mark = null;
            }
            canvas.Restore();
        }
    }
}
