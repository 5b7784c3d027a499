/*
 * Activity showing a drawing from DrawingViewModel in a DeltaDrawingView. While resumed it listens
 * to the view model's PropertyChanged: a new Drawing rebuilds the platform drawing, its marks, its
 * position and its tile loading, and a CenterPosition change resets the zoom and recenters on
 * ViewModel.Point. OnResume re-raises Drawing so this setup runs again each time the activity
 * comes back.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using GalroVan.Core.ViewModels;
using MvvmCross.Platforms.Android.Views;
using Android.Views;
using AndroidX.AppCompat.Widget;
using MvvmCross.ViewModels;
using JalvaTro.Droid.AlbetiaControls.DeltaDrawingView;

namespace JalvaTro.Droid.Views
{
    /// <summary>
    /// Rotation and screen size changes are handled in place, so the activity and its loaded
    /// drawing are kept.
    /// </summary>
    [Register("GalroVan.Droid.Views.DrawingView")]
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DrawingView : MvxActivity<DrawingViewModel>
    {       

        protected Toolbar _toolbar;

        DeltaDrawingView drawingView;

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
         
            SetContentView(Resource.Layout.DrawingView);

            drawingView = FindViewById<DeltaDrawingView>(Resource.Id.drawingView);

            // The view is read-only whenever the view model does not allow editing.
            drawingView.ReadOnly = !this.ViewModel.CanEdit;

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                SupportActionBar.SetHomeButtonEnabled(true);

                // Up shows the cancel icon, and OnOptionsItemSelected maps it to the close
                // command.
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.cancel);
            }
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // The close command runs before the base handling of the item.
                ViewModel.DrawingCloseCommandAsync.Execute(null);
            }

            return base.OnOptionsItemSelected(item);
        }

        public Android.Views.View View
        {
            get
            {
                return _view;
            }
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.ViewModel.Drawing))
            {
                // A fresh DroidDrawing is built from the drawing's size and tile size, and the
                // tile handler below is attached to this new object.
                this.drawingView.Drawing = new DroidDrawing(ViewModel.Drawing.Width, ViewModel.Drawing.Height, ViewModel.Drawing.TileWidth, ViewModel.Drawing.TileHeight)
                { Id = this.ViewModel.Drawing.Id, ProjectId = ViewModel.Drawing.ProjectId };

                drawingView.Marks = ViewModel.Entry.Marks;

                // Point is scaled by the drawing size and offset by half the view size, which
                // centres that point. With Point.X 0.25, Width 2000 and a view 800 wide,
                // CanvasPosX is -500 + 400 = -100.
                drawingView.CanvasPosX = (float)((-ViewModel.Point.X * ViewModel.Drawing.Width) + View.Width / 2);
                drawingView.CanvasPosY = (float)((-ViewModel.Point.Y * ViewModel.Drawing.Height) + View.Height / 2);

                // Before layout the width is 0, so the offsets are computed again 100 ms later and
                // the view is redrawn.
                if (View.Width == 0)
                {
                    drawingView.PostDelayed(() =>
                    {
                        drawingView.CanvasPosX = (float)((-ViewModel.Point.X * ViewModel.Drawing.Width) + View.Width / 2);
                        drawingView.CanvasPosY = (float)((-ViewModel.Point.Y * ViewModel.Drawing.Height) + View.Height / 2);
                        drawingView.Invalidate();
                    }, 100);
                 }

                // Each tile request fetches bytes from the view model, decodes them into a bitmap
                // and marks the tile Loaded with the current time. Any exception, including a
                // failed fetch or null bytes, marks the tile Invalid instead.
                drawingView.Drawing.GetTileRequest += async (s, tre) =>
                {
                    try
                    {
                        var bytes = await ViewModel.GetTile(tre.Tile.Index, tre.Tile.Drawing);

                        var bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);

                        tre.Tile.Bitmap = bitmap;
                        tre.Tile.LoadedTime = System.DateTime.Now;
                        tre.Tile.State = TileRequestState.Loaded;
                    }
                    catch
                    {
                        tre.Tile.State = TileRequestState.Invalid;
                    }
                };
                drawingView.Invalidate();
            }

            if (e.PropertyName == nameof(this.ViewModel.CenterPosition))
            {
                // Zoom returns to 1 before recentering, so the scale terms below multiply by 1.
                drawingView.ScaleFactor = 1;
                drawingView.CanvasPosX = (float)((-ViewModel.Point.X * ViewModel.Drawing.Width) * drawingView.ScaleFactor + View.Width / 2);
                drawingView.CanvasPosY = (float)((-ViewModel.Point.Y * ViewModel.Drawing.Height) * drawingView.ScaleFactor + View.Height / 2);

                drawingView.Invalidate();
            }
        }

        protected override void OnResume()
        {

            this.ViewModel.PropertyChanged += OnPropertyChanged;

            // Re-raising Drawing replays the setup for a drawing that is already loaded, because
            // the handler was detached while the activity was paused.
            if (this.ViewModel.Drawing != null)
            {
                this.ViewModel.RaisePropertyChanged(nameof(this.ViewModel.Drawing));
            }

            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Detaching here pairs with the attach in OnResume, so each resume leaves exactly one
            // handler attached.
            this.ViewModel.PropertyChanged -= OnPropertyChanged;
        }
    }
}
