using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace JalvaTro.Droid.AlbetiaControls
{
    /// <summary>
    /// Signature pad: a finger draws black strokes on a transparent bitmap the size of the view, which
    /// is handed out as PNG. Strokes are drawn straight into the bitmap, so a size change starts
    /// a new, empty pad.
    /// </summary>
    public class SignaturePadView : View
    {
        private Bitmap PadBitmap;
        private Canvas PadCanvas;
        private readonly Paint StrokePaint = new Paint { Color = Color.Black, StrokeWidth = 6 };
        private float LastX;
        private float LastY;

        public bool IsEmpty { get; private set; } = true;

        public SignaturePadView(Context context)
          : base(context, null, 0)
        { }

        public SignaturePadView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        { }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            Clear(w, h);
        }

        public void Clear()
        {
            Clear(Width, Height);
        }

        private void Clear(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return;

            PadBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            PadCanvas = new Canvas(PadBitmap);
            IsEmpty = true;
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (PadBitmap != null)
                canvas.DrawBitmap(PadBitmap, 0, 0, null);
        }

        /// <summary>
        /// Down starts a stroke; every move adds a line from the last point to the new one.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (PadCanvas == null)
                return false;

            float x = e.GetX();
            float y = e.GetY();

            if (e.Action == MotionEventActions.Down)
            {
                LastX = x;
                LastY = y;
            }
            else if (e.Action == MotionEventActions.Move || e.Action == MotionEventActions.Up)
            {
                PadCanvas.DrawLine(LastX, LastY, x, y, StrokePaint);
                LastX = x;
                LastY = y;
                IsEmpty = false;
                Invalidate();
            }

            return true;
        }

        /// <summary>
        /// The drawn signature as a PNG stream positioned at its start, or null while nothing has
        /// been drawn.
        /// </summary>
        public Stream GetPngStream()
        {
            if (IsEmpty || PadBitmap == null)
                return null;

            var stream = new MemoryStream();
            PadBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            stream.Position = 0;
            return stream;
        }
    }
}
