/*
 * Pan-and-zoom Android view that paints a tiled drawing with draggable marks on top. Touches go
 * first to a scale detector (a pinch changes ScaleFactor and shifts CanvasPosX/Y so the view
 * centre stays fixed) and a gesture detector (a long press selects or adds a mark, a tap reports a
 * mark), then to OnTouchEvent, which pans the canvas or builds up the selected mark's drag offset
 * and applies or deletes it on release. OnDraw turns this shared state into a translate-then-scale
 * transform. DroidDrawing creates tiles lazily, fetches them on a background task and raises
 * TileLoaded, which triggers a redraw.
 */
using System;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using GalroVan.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Droid.AlbetiaControls.DeltaDrawingView
{
    public class DeltaDrawingView : View
    {
        private readonly ScaleGestureDetector ScaleGestureDetector;
        private readonly GestureDetector GestureDetector;

        private static readonly int InvalidPointerId = -1;
        /// <summary>
        /// Id of the finger whose movement drives panning and dragging; InvalidPointerId (-1) while
        /// no gesture is active.
        /// </summary>
        private int _activePointerId = InvalidPointerId;
        private float _lastTouchX;
        private float _lastTouchY;

        //Scale&Position
        public float ScaleFactor = 1.0f;
        /// <summary>
        /// Screen-pixel offset of the drawing's origin; OnDraw translates by it before scaling, so
        /// screen = CanvasPos + drawing * ScaleFactor.
        /// </summary>
        public float CanvasPosX;
        public float CanvasPosY;
        /// <summary>
        /// Screen-pixel drag offset of SelectedMark since the last Down; it is divided by
        /// ScaleFactor when added to the mark on release.
        /// </summary>
        protected float MarkMovePosX;
        protected float MarkMovePosY;

        //Tiles&Marks
        public IDroidDrawing _Drawing;
        public ObservableCollection<IDrawingMark> Marks;
        public IDrawingMark SelectedMark;

        //Images
        protected Bitmap EmptyImage;
        protected Bitmap InvalidImage;
        protected Bitmap MarkImage;
        protected Bitmap TrashImage;
        protected Bitmap TrashOverImage;

        /// <summary>
        /// Together with the 75x100 marker size below, drawing the image at Left - 37 and Top - 100
        /// puts the mark's point 37 px from the image's left edge and on its bottom edge.
        /// </summary>
        protected int LeftMarkImageCalibration = 37;
        protected int TopMarkImageCalibration = 100;

        protected int MarkImageWidth = 75;
        protected int MarkImageHeight = 100;

        /// <summary>
        /// Side of the square trash target, in screen pixels, centred horizontally along the bottom
        /// of the view.
        /// </summary>
        protected int TrashImageSize = 200;
        public bool ReadOnly = false; 

        public event EventHandler OnTouchMark;
        /// <summary>
        /// When handled, replaces the default long-press behaviour; the handler gets the pressed
        /// spot, in drawing coordinates, as a new Mark passed as sender.
        /// </summary>
        public event EventHandler OnLongPrees;

        public DeltaDrawingView(Context context)
          : base(context, null, 0)
        {
            ScaleGestureDetector = new ScaleGestureDetector(context, new MyScaleListener(this));
            GestureDetector = new GestureDetector(context, new MyGestureListener(this));
        }

        public DeltaDrawingView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            ScaleGestureDetector = new ScaleGestureDetector(context, new MyScaleListener(this));
            GestureDetector = new GestureDetector(context, new MyGestureListener(this));

            // Decodes the placeholder, marker and trash bitmaps once here; OnDraw only scales
            // copies of them.
            EmptyImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.emptytile);
            InvalidImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.invalidtile);
            MarkImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.mapmarker);
            TrashImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.trash);
            TrashOverImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.trash_over);

            Marks = new ObservableCollection<IDrawingMark>();

        }
      
        /// <summary>
        /// Setting the drawing hooks its TileLoaded event so every finished tile triggers a redraw.
        /// </summary>
        public IDroidDrawing Drawing
        {
            get { return _Drawing; }
            set
            {
                _Drawing = value;
                _Drawing.TileLoaded += (s, tre) =>
                {
                    // TileLoaded is raised from a Task.Run thread, so RedrawTile uses
                    // PostInvalidate, which may be called off the UI thread.
                    RedrawTile(tre.Tile.Index);
                };
            }
        }

        /// <summary>
        /// Converts a screen point to drawing coordinates by undoing the pan and then the scale,
        /// e.g. CanvasPosX 100, ScaleFactor 2, touch x 300 gives 100. The array is overwritten in
        /// place and returned.
        /// </summary>
        private float[] TranslateCoordinates(float[] coordinates)
        {
            //scale
            var x = (coordinates[0] - CanvasPosX) / ScaleFactor;
            //translate
            var y = (coordinates[1] - CanvasPosY) / ScaleFactor;

            coordinates[0] = x;
            coordinates[1] = y;

            return coordinates;
        }
        public override bool OnTouchEvent(MotionEvent ev)
        {
            try
            {
                // Both detectors see every event before the manual pan/drag handling below; a
                // disposed detector is reported to App Center and the event is still handled here.
                ScaleGestureDetector.OnTouchEvent(ev);
                GestureDetector.OnTouchEvent(ev);
            }
            catch (ObjectDisposedException ode)
            {
                Crashes.TrackError(ode);
            }
            // Masking removes the pointer-index bits so secondary-finger events match the plain
            // action values.
            MotionEventActions masked = ev.Action & MotionEventActions.Mask;

            int pointerIndex;

            switch (masked)
            {
                case MotionEventActions.Down:
                    {
                        _lastTouchX = ev.GetX();
                        _lastTouchY = ev.GetY();

                        // A new gesture starts with no pending mark offset.
                        MarkMovePosX = 0;
                        MarkMovePosY = 0;

                        _activePointerId = ev.GetPointerId(0);
                        break;
                    }
                case MotionEventActions.Move:
                    {

                        pointerIndex = ev.FindPointerIndex(_activePointerId);
                        float x = ev.GetX(pointerIndex);
                        float y = ev.GetY(pointerIndex);

                        // While a pinch is running, movement is left to the scale listener, but
                        // the last position below is still updated so panning resumes without a
                        // jump.
                        if (!ScaleGestureDetector.IsInProgress)
                        {
                            float distanceX = x - _lastTouchX;
                            float distanceY = y - _lastTouchY;
                            // With no selected mark, a drag pans the canvas; after a long press
                            // has selected a mark, the same drag only moves that mark's preview
                            // offset.
                            if (SelectedMark == null)//moving canvas
                            {
                                CanvasPosX += distanceX;
                                CanvasPosY += distanceY;
                            }
                            else
                            //moving mark
                            {
                                MarkMovePosX += distanceX;
                                MarkMovePosY += distanceY;
                            }
                            Invalidate();
                        }


                        _lastTouchX = x;
                        _lastTouchY = y;
                        break;
                    }
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    {
                        _activePointerId = InvalidPointerId;
                        if (SelectedMark!=null)
                        {
                            // The screen-pixel offset becomes drawing units and is truncated, e.g.
                            // an offset of 150 px at ScaleFactor 2 moves the mark by 75.
                            SelectedMark.Left =  SelectedMark.Left + (int)(MarkMovePosX / ScaleFactor);
                            SelectedMark.Top = SelectedMark.Top + (int)(MarkMovePosY / ScaleFactor);
                            
                            // Trash zone in drawing coordinates: screen x from (Width -
                            // TrashImageSize) / 2 to (Width + TrashImageSize) / 2 and screen y
                            // across the bottom TrashImageSize pixels, each mapped through
                            // (-CanvasPos + screen) / ScaleFactor. With Width 1000 that is screen
                            // x 400 to 600. A mark released inside it is removed.
                            if (SelectedMark.Left > ((-CanvasPosX +(Width - TrashImageSize) / 2)/ ScaleFactor )&& 
                                SelectedMark.Left < ((-CanvasPosX + (Width + TrashImageSize) / 2)/ ScaleFactor ) && 
                                SelectedMark.Top > ((-CanvasPosY + (Height - TrashImageSize))/ ScaleFactor) && 
                                SelectedMark.Top < ((-CanvasPosY + Height)/ScaleFactor))
                            {
                                Marks.Remove(SelectedMark);
                            }

                            // Clearing the selection ends the drag, so later moves pan the canvas
                            // again.
                            SelectedMark = null;
                            this.Invalidate();
                        }
                        break;
                    }
                case MotionEventActions.PointerUp:
                    {
                        // The index of the finger that went up sits in the action's pointer-index
                        // bits.
                        int pointerIndex1 = ((int)ev.Action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
                        int pointerId = ev.GetPointerId(pointerIndex1);
                        if (pointerId == _activePointerId)
                        {
                            // If the tracked finger lifted, tracking passes to the other finger
                            // (index 1 or 0) and its current position becomes the new reference,
                            // so the next Move does not jump.
                            int newPointerIndex = pointerIndex1 == 0 ? 1 : 0;
                            _lastTouchX = ev.GetX(newPointerIndex);
                            _lastTouchY = ev.GetY(newPointerIndex);
                            _activePointerId = ev.GetPointerId(newPointerIndex);
                        }
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Raises OnTouchMark with the touched mark as sender; the gesture listener's OnDown calls
        /// it.
        /// </summary>
        public void MarkTouched(IDrawingMark mark)
        {
            if (OnTouchMark != null)
            {
                OnTouchMark(mark, EventArgs.Empty);
            }
        }

        //internal
        private class MyScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private readonly DeltaDrawingView _view;

            public MyScaleListener(DeltaDrawingView view)
            {
                this._view = view;
            }
            public override bool OnScale(ScaleGestureDetector detector)
              
            {

                // detector.ScaleFactor is the change since the last callback, so the new absolute
                // scale is its product with the current one, clamped to 0.1–5.
                if (detector.ScaleFactor != 1)
                {
                    float scaleChangeFactor = _view.ScaleFactor * detector.ScaleFactor;

                    if (scaleChangeFactor > 5)
                    {
                        scaleChangeFactor = 5;
                    }
                    if (scaleChangeFactor < 0.1f)
                    {
                        scaleChangeFactor = 0.1f;
                    }

                    // The comparisons are strict, so a product clamped to exactly 0.1 or 5 changes
                    // nothing and the scale stays as it was.
                    if (scaleChangeFactor < 5 && scaleChangeFactor > 0.1f)
                    {
                        float[] focusPoint = _view.TranslateCoordinates(new float[] { _view.Width / 2, _view.Height / 2 });

                        // Distance in screen pixels from the drawing origin to the view centre.
                        float Width = _view.Width / 2 - _view.CanvasPosX;
                        float Height = _view.Height / 2 - _view.CanvasPosY;

                        //translate to canvas coordinates

                        float translateX = Width - Width * detector.ScaleFactor;
                        // Moving the origin by distance * (1 - change) keeps the drawing point
                        // under the view centre fixed, e.g. view width 1000, CanvasPosX 0, change
                        // 1.1: distance 500, shift -50, and the centre point (500 + 50) / 1.1 =
                        // 500 drawing units stays put.
                        float translateY = Height - Height * detector.ScaleFactor;

                        _view.ScaleFactor = scaleChangeFactor;
                        _view.CanvasPosX += translateX;
                        _view.CanvasPosY += translateY;

                        _view.Invalidate();
                    }
                }

                return true;
            }
        }
      
        internal class MyGestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly DeltaDrawingView _view;

            public MyGestureListener(DeltaDrawingView view)
            {
                this._view = view;
            }

            /// <summary>
            /// Reacts to a long press: it either hands the pressed spot to the OnLongPrees handler
            /// or, in the default action, selects a mark there or adds a new one.
            /// </summary>
            public override void OnLongPress(MotionEvent e)
            {
                base.OnLongPress(e);

                // Converts the press position to drawing coordinates for both the event and the
                // hit test.
                float[] c = _view.TranslateCoordinates(new float[] { e.GetX(0), e.GetY(0) });

                float x = c[0];
                float y = c[1];

                if (_view.OnLongPrees != null)
                {
                    _view.OnLongPrees(new Mark { Left = x, Top = y }, EventArgs.Empty);
                }
                else //default action
                {
                    if(_view.ReadOnly)
                    return;

                    foreach (IDrawingMark mark in _view.Marks)
                    {
                        // Hit box of a drawn marker in drawing units: from Left - 37/ScaleFactor
                        // to Left + 38/ScaleFactor across, and from Top - 100/ScaleFactor to Top
                        // down. On screen it stays the fixed 75x100 image above the mark's point
                        // at any zoom. The first match in collection order is selected.
                        if (mark.Left + (_view.MarkImageWidth - _view.LeftMarkImageCalibration) / _view.ScaleFactor > x
                          && mark.Left - _view.LeftMarkImageCalibration / _view.ScaleFactor < x
                          && mark.Top + (_view.MarkImageHeight - _view.TopMarkImageCalibration) / _view.ScaleFactor > y
                          && mark.Top - _view.TopMarkImageCalibration / _view.ScaleFactor < y)
                        {
                            _view.SelectedMark = mark;
                            break;
                        }
                    }
                    // A long press away from every mark adds one at the truncated drawing
                    // coordinates; it is not selected.
                    if (_view.SelectedMark == null)
                    {
                        _view.Marks.Add(new Mark((int)x, (int)y));
                        _view.Invalidate();
                    }
                    
                }

            }

            public override bool OnDown(MotionEvent e)
            {

                base.OnDown(e);

                float[] c = _view.TranslateCoordinates(new float[] { e.GetX(0), e.GetY(0) });

                float x = c[0];
                float y = c[1];


                // A tap is reported only while no mark is being dragged; it uses the same hit box
                // as the long press and reports only the first match.
                if (_view.SelectedMark == null)
                {
                    foreach (IDrawingMark mark in _view.Marks)
                    {
                        if (mark.Left + (_view.MarkImageWidth - _view.LeftMarkImageCalibration) / _view.ScaleFactor > x
                          && mark.Left - _view.LeftMarkImageCalibration / _view.ScaleFactor < x
                          && mark.Top + (_view.MarkImageHeight - _view.TopMarkImageCalibration) / _view.ScaleFactor > y
                          && mark.Top - _view.TopMarkImageCalibration / _view.ScaleFactor < y)
                        {
                            _view.MarkTouched(mark);
                            break;
                        }
                    }
                }
                return true;
            }
        }


        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            canvas.Save();
            
            // Translate then scale, so drawing point p lands on screen at CanvasPos + p *
            // ScaleFactor, the mapping TranslateCoordinates inverts.
            canvas.Translate(CanvasPosX, CanvasPosY);
            canvas.Scale(ScaleFactor, ScaleFactor);
            if (Drawing != null)
            {
                for (int y = 0; y < Drawing.YTilesCount; y++)
                {
                    for (int x = 0; x < Drawing.XTilesCount; x++)
                    {
                        // Visibility test in screen pixels: only tiles whose span overlaps the
                        // canvas are fetched and drawn, so off-screen tiles are never requested.
                        if (CanvasPosX + (x + 1) * Drawing.TileWidth * ScaleFactor >= 0 &&
                            CanvasPosX + x * Drawing.TileWidth * ScaleFactor <= canvas.Width &&
                            CanvasPosY + (y + 1) * Drawing.TileHeight * ScaleFactor >= 0 &&
                            CanvasPosY + y * Drawing.TileHeight * ScaleFactor <= canvas.Height)
                        {
                            // GetTile starts a background load on first access and returns a
                            // Loading tile until then.
                            DrawingViewTile tile = Drawing.GetTile(x, y);

                            if (tile.State == TileRequestState.Loaded)
                            {
                                canvas.DrawBitmap(tile.Bitmap,
                                                   x * Drawing.TileWidth,
                                                   y * Drawing.TileHeight,
                                                   null);

                            }
                            else if (tile.State == TileRequestState.Invalid)
                            {
                                canvas.DrawBitmap(InvalidImage,
                                                   x * Drawing.TileWidth,
                                                   y * Drawing.TileHeight,
                                                   null);
                            }
                            else
                            {
                                // Any state other than Loaded or Invalid, such as Loading or
                                // unset, shows the placeholder centred in the tile's cell at its
                                // natural size.
                                canvas.DrawBitmap(EmptyImage,
                                                    (x * Drawing.TileWidth) + Drawing.TileWidth / 2 - EmptyImage.Width / 2,
                                                    (y * Drawing.TileHeight) + Drawing.TileHeight / 2 - EmptyImage.Height / 2,
                                                    null);

                            }

                        }
                    }
                }
                if (Marks.Count > 0)
                {
                    Bitmap mark;

                    try
                    {
                        // Dividing by ScaleFactor cancels the canvas scale, so markers keep a
                        // 75x100 screen size, e.g. at ScaleFactor 5 the bitmap is 15x20. If
                        // scaling throws, a different drawable becomes the marker image and
                        // scaling is retried.
                        mark = Bitmap.CreateScaledBitmap(MarkImage, (int)(MarkImageWidth / ScaleFactor), (int)(MarkImageHeight / ScaleFactor), true);
                    }
                    catch (Exception)
                    {
                        MarkImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Photo_Resized);
                        mark = Bitmap.CreateScaledBitmap(MarkImage, (int)(MarkImageWidth / ScaleFactor), (int)(MarkImageHeight / ScaleFactor), true);
                    }

                    foreach (var itm in Marks)
                    {
                        // Unselected marks are drawn at their stored position with the point
                        // calibration applied.
                        if (SelectedMark == null || SelectedMark != itm)
                        {
                            mark = Bitmap.CreateScaledBitmap(MarkImage, (int)(MarkImageWidth / ScaleFactor), (int)(MarkImageHeight / ScaleFactor), true);
                            canvas.DrawBitmap(mark, itm.Left - LeftMarkImageCalibration / ScaleFactor, itm.Top - TopMarkImageCalibration / ScaleFactor, null);
                        }
                        else
                        {
                            // The selected mark is drawn at twice the size and shifted by the live
                            // drag offset; doubling the calibration keeps its point under the
                            // moved position.
                            Bitmap selectedmark = Bitmap.CreateScaledBitmap(MarkImage, (int)(MarkImageWidth / ScaleFactor * 2), (int)(MarkImageHeight / ScaleFactor * 2), true);
                            canvas.DrawBitmap(selectedmark, 
                                SelectedMark.Left + (MarkMovePosX - LeftMarkImageCalibration * 2) / ScaleFactor, 
                                SelectedMark.Top +  (MarkMovePosY - TopMarkImageCalibration * 2) / ScaleFactor, null);
                        
                            selectedmark.Recycle();
                            selectedmark.Dispose();
                            selectedmark = null;
                        }

                    }
                    mark.Recycle();
                    mark.Dispose();
                    mark = null;
                }
                //draw trash
                if (SelectedMark != null)
                {
                    Bitmap image;

                    // The trash target uses the highlighted image while the dragged mark's offset
                    // position lies inside the same screen zone tested on release.
                    if (SelectedMark.Left + (MarkMovePosX - LeftMarkImageCalibration)/ScaleFactor >  ((-CanvasPosX + (Width - TrashImageSize) / 2)/ ScaleFactor )&& 
                                SelectedMark.Left + (MarkMovePosX - LeftMarkImageCalibration) / ScaleFactor < ((-CanvasPosX + (Width + TrashImageSize) / 2)/ ScaleFactor ) && 
                                SelectedMark.Top +( MarkMovePosY - TopMarkImageCalibration) /ScaleFactor>((-CanvasPosY + (Height - TrashImageSize))/ ScaleFactor) && 
                                SelectedMark.Top + (MarkMovePosY - TopMarkImageCalibration) /ScaleFactor< ((-CanvasPosY + Height) / ScaleFactor ))
                    {
                        image = Bitmap.CreateScaledBitmap(TrashOverImage, (int)(TrashImageSize/ ScaleFactor), (int)(TrashImageSize / ScaleFactor), true);
                    }
                    else
                    {
                        image = Bitmap.CreateScaledBitmap(TrashImage, (int)(TrashImageSize / ScaleFactor), (int)(TrashImageSize / ScaleFactor), true);
                    }
                    // Places the target centred at the bottom of the view, converted to drawing
                    // coordinates because the canvas is already transformed.
                    canvas.DrawBitmap(image, (-CanvasPosX + (Width - TrashImageSize) / 2) / ScaleFactor, (-CanvasPosY + (Height - TrashImageSize)) / ScaleFactor, null);
                    image.Recycle();
                    image.Dispose();
                    image = null;
                }
            }
            canvas.Restore();

        }


        /// <summary>
        /// The index is not used; a tile load redraws the whole view.
        /// </summary>
        protected void RedrawTile(int index)
        {
            PostInvalidate();
        }
    }
      
    public class Mark : IDrawingMark
    {
        public float Top { get; set; }
        public float Left { get; set; }

        public Mark()
        { }

        /// <summary>
        /// Integer overload used when creating a mark from truncated touch coordinates.
        /// </summary>
        public Mark(int left, int top)
        {
            Left = left;
            Top = top;
        }
    }

    /// <summary>
    /// Tile source for the view: it splits a width x height area into tiles, caches one
    /// DrawingViewTile per slot, and loads missing tiles through the asynchronous GetTileRequest
    /// event.
    /// </summary>
    public class DroidDrawing : Drawing, IDroidDrawing
    {
        List<DrawingViewTile> CashedTiles;

        public event Func<Object, GetTileRequestEventArgs, Task> GetTileRequest;
        public event EventHandler<GetTileRequestEventArgs> TileLoaded;

        public DroidDrawing()
          : base()
        {
        }

        /// <summary>
        /// Tile sizes of 0 mean a single tile spanning the whole dimension.
        /// </summary>
        public DroidDrawing(int width, int height, int tileWidth = 0, int tileHeight = 0)
          : this()
        {
            this.Initialize(width, height, tileWidth, tileHeight);
        }

        public void Initialize(int width,
          int height,
          int tileWidth = 0,
          int tileHeight = 0)
        {
            base.Width = width;
            base.Height = height;

            if (tileWidth == 0)
            {
                base.TileWidth = base.Width;
            }
            else
            {
                base.TileWidth = tileWidth;
            }

            if (tileHeight == 0)
            {
                base.TileHeight = base.Height;
            }
            else
            {
                base.TileHeight = tileHeight;
            }

            // One null slot per tile; a null slot means the tile has not been requested yet.
            CashedTiles = new List<DrawingViewTile>();

            for (int i = 0; i < base.TilesCount; i++)
            {
                CashedTiles.Add(null);
            }
        }



        /// <summary>
        /// On first access it creates a Loading tile, stores it before starting the request so
        /// later draws don't request it again, and runs the GetTileRequest handlers on a background
        /// task, then raises TileLoaded. The same cached instance is returned every time.
        /// </summary>
        public DrawingViewTile GetTile(int index)
        {
            if (CashedTiles[index] == null)
            {
                GetTileRequestEventArgs args = new GetTileRequestEventArgs();

                DrawingViewTile tile = new DrawingViewTile
                {
                    Index = index,
                    State = TileRequestState.Loading,
                    Drawing = this
                };

                args.Tile = tile;

                CashedTiles[index] = tile;

                var task = Task.Run(async () =>
                {
                    // Whatever the awaited handler sets on args.Tile is what the view sees after
                    // TileLoaded.
                    await OnGetTileRequest(args);
                    OnTileLoaded(args);
                });
            }

            return CashedTiles[index];
        }

        protected virtual async Task OnGetTileRequest(GetTileRequestEventArgs e)
        {
            //  Raise the event by using the () operator.
            if (GetTileRequest != null)
                await GetTileRequest(this, e);
        }

        protected virtual void OnTileLoaded(GetTileRequestEventArgs e)
        {
            //  Raise the event by using the () operator.
            if (TileLoaded != null)
                TileLoaded(this, e);
        }

        /// <summary>
        /// Row-major index, e.g. with XTilesCount 4, tile (1, 2) is slot 9.
        /// </summary>
        public DrawingViewTile GetTile(int x, int y)
        {
            return GetTile(x + (y * XTilesCount));
        }
    }

    public class GetTileRequestEventArgs : EventArgs
    {
        public DrawingViewTile Tile { get; set; }
    }

    /// <summary>
    /// Cache entry for one tile: its position, the bitmap once loaded and the request state OnDraw
    /// picks an image by.
    /// </summary>
    public class DrawingViewTile
    {
        public Drawing Drawing { get; set; }
        public int Index { get; set; }

        public Bitmap Bitmap { get; set; }
        public TileRequestState? State { get; set; }

        public DateTime RequestTime { get; set; }
        public DateTime LoadedTime { get; set; }
    }
}
