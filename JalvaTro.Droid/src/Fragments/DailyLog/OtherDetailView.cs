/*
 * An Android activity that shows the details of an "other" daily log entry: a drawing preview that
 * reports taps as relative positions, a row of attachment thumbnails, and an optional map with a
 * location marker. It reacts to view model property changes by name, subscribing in OnResume and
 * unsubscribing in OnPause, so changes raised while paused are not applied. The one exception is
 * the attachment row, which is rebuilt on resume when NeedRefreshPreviewsView is set. The map is
 * requested only once MapVisibility is true, and every map call is skipped until OnMapReady stores
 * the GoogleMap instance.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.AlbetiaControls;
using MimeMapping;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;
using Color = Android.Graphics.Color;
using Bitmap = Android.Graphics.Bitmap;
using Activity = Android.App.Activity;
using File = Java.IO.File;
using View = Android.Views.View;
using GalroVan.Data.Models;
using GalroVan.Data.Classes;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Screen size and orientation changes are handled by the activity itself, so rotating the
    /// device does not recreate it or reload the map.
    /// </summary>
    [Android.App.Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class OtherDetailView : BaseSectionSortedActivity<OtherDetailViewModel, OtherDailyLogViewModel>, IOnMapReadyCallback
    {
        /// <summary>
        /// Cached so that GetMapAsync is requested at most once, however often MapVisibility is
        /// raised.
        /// </summary>
        MapFragment mapFragment;
        /// <summary>
        /// Null until OnMapReady runs; every helper that touches the map checks it first.
        /// </summary>
        GoogleMap googleMap;

        protected override int LayoutResource => Resource.Layout.other_detail;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Converts the release point to fractions of the view's size, so the view model gets a
            // position independent of screen pixels. For example, lifting at x=150 on a
            // 600-pixel-wide view gives 0.25. Down and move events are ignored.
            FindViewById<ImageView>(Resource.Id.drawingImageView).Touch += async (s, e) =>
            {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    var motionEvent = e.Event;
                    float touchX = motionEvent.GetX();
                    float touchY = motionEvent.GetY();
                    float percentX = touchX / ((View)s).Width;
                    float percentY = touchY / ((View)s).Height;
                    await ViewModel.ShowDrawingAtPositionCommand.ExecuteAsync(new PointF(percentX, percentY));
                }
            };
            // When focus leaves the item view, the displayed node name is reset from the entry. It
            // becomes the full name if a node id is set, otherwise the empty string. Gaining focus
            // changes nothing.
            FindViewById(Resource.Id.otherDetailItemView).FocusChange += (sender, e) =>
            {
                if (e.HasFocus == true)
                {
                    return;
                }

                if (ViewModel._Entry.StructureNodeId.HasValue)
                {
                    ViewModel.StructureNodeName = ViewModel._Entry.StructureNodeFullName;
                }
                else
                {
                    ViewModel.StructureNodeName = "";
                }
            };

            // If the map is hidden at creation, it is set up later by the MapVisibility branch of
            // OnPropertyChanged.
            if (ViewModel.MapVisibility)
            {
                InitMapFragment();
            }
        }

        private void InitMapFragment()
        {
            if (mapFragment == null)
            {
                // Assumes the layout contains a MapFragment with this id; the cast and the call
                // have no null handling.
                mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
                mapFragment.GetMapAsync(this);
            }

        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.detail_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Handler for the view model's HideSoftKeyboard event. It hides the keyboard for the
        /// focused view's window and then clears that focus. It does nothing if no view has focus.
        /// </summary>
        private void HideSoftKeybord(object sender, int e)
        {
            if (CurrentFocus == null) { return; }

            var inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
            CurrentFocus.ClearFocus();

        }

       /// <summary>
       /// Dispatches on the changed property name. SetCoordinates, SetMapCenter and
       /// ClearCoordinates act as triggers; the handler reads Location or InitialLocation at the
       /// moment the event arrives.
       /// </summary>
       private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.AttachmentsPreview))
            {
                RefreshAttachmentsPreviewsView();
            }
            else if (e.PropertyName == nameof(ViewModel.MapVisibility))
            {
                if (ViewModel.MapVisibility)
                {
                    InitMapFragment();
                    
                }
            }
            else if (e.PropertyName == nameof(ViewModel.SetCoordinates))
            {
                // Passes the accuracy as well, so an accuracy circle is drawn, unlike the marker
                // placed in OnMapReady.
                AddMarkToMap(new LatLng(ViewModel.Location.Latitude, ViewModel.Location.Longitude), ViewModel.Location.Accuracy);
            }
            else if (e.PropertyName == nameof(ViewModel.SetMapCenter))
            {
                CenterPosition(new LatLng(ViewModel.InitialLocation.Latitude, ViewModel.InitialLocation.Longitude));
            }
            else if (e.PropertyName == nameof(ViewModel.ClearCoordinates))
            {
                if (googleMap != null)
                {
                    googleMap.Clear();
                }

            }
            else if (e.PropertyName == nameof(ViewModel.Preview))
            {
                MarksImageView imageView = FindViewById<MarksImageView>(Resource.Id.drawingImageView);

                // Draws the decoded preview bytes, or the default background when there is no
                // preview.
                if (ViewModel.DrawingPreviewViewModel.Preview != null)
                {
                    Bitmap bitmap;
                    bitmap = BitmapFactory.DecodeByteArray(ViewModel.DrawingPreviewViewModel.Preview, 0, ViewModel.DrawingPreviewViewModel.Preview.Length);
                    imageView.SetImageBitmap(bitmap);
                }
                else
                {
                    imageView.SetImageResource(Resource.Drawable.default_drawing_bg);
                }
                
                // The source size lets the image view map mark positions from the drawing's
                // coordinates onto its own displayed size.
                imageView.SourceImageWidth = ViewModel._Entry.Drawing.Width;
                imageView.SourceImageHeight = ViewModel._Entry.Drawing.Height;
                
                // The old marks are always cleared. A new copy of the entry's marks is assigned
                // only when there are any, so an entry without marks leaves the cleared collection
                // in place.
                imageView.Marks.Clear();
                if (ViewModel._Entry.Marks.Count > 0)
                {
                    imageView.Marks = new ObservableCollection<IDrawingMark>(ViewModel._Entry.Marks);
                }

                // Forces a redraw so the new bitmap and marks appear together.
                imageView.Invalidate();
            }
        }

        /// <summary>
        /// Rebuilds the thumbnail row from scratch on every call and skips attachments marked
        /// Deleted. Each tile is 385x350 pixels, holding a 340x340 image at the top left and a
        /// 42x42 overlay image at the bottom right.
        /// </summary>
        private void RefreshAttachmentsPreviewsView()
        {
            ViewModel.NeedRefreshPreviewsView = false;

            var linearLayout = FindViewById<LinearLayout>(Resource.Id.attachmentsPreviewLayout);
            linearLayout.RemoveAllViews();

            foreach (var attachment in ViewModel._Entry.Attachments)
            {
                if(attachment.EditState == EditState.Deleted)
                {
                    continue;
                }

                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(385, 350);

                RelativeLayout attachmentLayout = new RelativeLayout(linearLayout.Context);
                layoutParams.SetMargins(8, 0, 0, 4);
                attachmentLayout.LayoutParameters = layoutParams;

                RelativeLayout.LayoutParams imgParam = new RelativeLayout.LayoutParams(340, 340);
                imgParam.AddRule(LayoutRules.AlignParentLeft);
                imgParam.AddRule(LayoutRules.AlignParentTop);

                ImageView imageView = new ImageView(linearLayout.Context);
                imageView.LayoutParameters = imgParam;
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);

                // Thumbnail source, in order: the preview's data; otherwise the raw attachment
                // data, when a preview is available but its data is missing; otherwise an icon
                // chosen from the MIME type guessed from the file name.
                if (attachment.PreviewAvailable && attachment.Preview != null && attachment.Preview.Data != null)
                {
                    Bitmap bitmap = BitmapFactory.DecodeByteArray(attachment.Preview.Data, 0, attachment.Preview.Data.Length);
                    imageView.SetImageBitmap(bitmap);
                }
                else if (attachment.PreviewAvailable && attachment.Data != null
                    && (attachment.Preview == null || attachment.Preview.Data == null))
                {
                    Bitmap bitmap = BitmapFactory.DecodeByteArray(attachment.Data, 0, attachment.Data.Length);
                    imageView.SetImageBitmap(bitmap);
                }
                else
                {
                    imageView.SetImageResource(new DroidMimeTypeToDrawableIconConverter().Convert(MimeUtility.GetMimeMapping(attachment.Name)));
                }

                RelativeLayout.LayoutParams overlayImgParam = new RelativeLayout.LayoutParams(42, 42);
                overlayImgParam.AddRule(LayoutRules.AlignParentBottom);
                overlayImgParam.AddRule(LayoutRules.AlignParentRight);
                overlayImgParam.SetMargins(18, 18, 2, 8);

                // The overlay image view is added without any image set here.
                ImageView overlayImageView = new ImageView(imageView.Context);
                overlayImageView.LayoutParameters = overlayImgParam;

                attachmentLayout.AddView(imageView);
                attachmentLayout.AddView(overlayImageView);
                ((LinearLayout)linearLayout).AddView(attachmentLayout);
                imageView.Clickable = true;
                // Each lambda captures that iteration's attachment. A tap shows the attachment and
                // a long press opens its actions.
                imageView.Click += async (s, args) =>
                {
                    await ViewModel.AttachmentsPreviewsViewModel.ShowAttachmentCommand.ExecuteAsync(attachment);
                };
                imageView.LongClickable = true;
                imageView.LongClick += async (s, args) =>
                {
                    await ViewModel.AttachmentsPreviewsViewModel.ActionAttachmentCommand.ExecuteAsync(attachment);
                };
            }

            // The flag is cleared again after the rebuild, and HasAttachments is raised so that
            // bindings depending on the row's contents update.
            ViewModel.NeedRefreshPreviewsView = false;
            ViewModel.RaisePropertyChanged(nameof(OtherDetailViewModel.HasAttachments));
        }

        /// <summary>
        /// Subscribes before the base call. It then catches up on an attachment change that was
        /// flagged while the activity was paused and not subscribed.
        /// </summary>
        protected override void OnResume()
        {
            ViewModel.HideSoftKeyboard += HideSoftKeybord;
            ViewModel.PropertyChanged += OnPropertyChanged;

            if (ViewModel.NeedRefreshPreviewsView)
            {
                RefreshAttachmentsPreviewsView();
            }

            base.OnResume();
        }

        protected override void OnPause()
        {
            // Detaching here keeps a paused activity from updating views in response to the view
            // model.
            ViewModel.HideSoftKeyboard -= HideSoftKeybord;
            ViewModel.PropertyChanged -= OnPropertyChanged;

            base.OnPause();
        }

        protected override void OnViewModelSet()
        {
            // The content view is set before the base call, so the layout's views exist when the
            // base binds them.
            SetContentView(LayoutResource);
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            base.OnViewModelSet();
        }

        /// <summary>
        /// Exported under this name so the Java side can call it. It publishes a
        /// DeltaDataUpdatedMessage tagged "msg_AddAttachment" through the messenger. Any exception
        /// is swallowed, and the method always returns an empty string.
        /// </summary>
        [Java.Interop.Export("AddAttachmentMessage")]
        public string AddAttachmentMessage()
        {
            try
            {
                var m = new DeltaDataUpdatedMessage(this, "msg_AddAttachment");
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(m);
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Stores the map for the other helpers and zooms to the initial location at level 15 when
        /// one exists. It enables the zoom, compass and my-location controls and marks the current
        /// location without an accuracy circle. Finally it wires long presses to MapLongClick.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            this.googleMap = googleMap;

            if(ViewModel.InitialLocation != null)
            {
                googleMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(ViewModel.InitialLocation.Latitude, ViewModel.InitialLocation.Longitude), 15));
            }
            
            googleMap.UiSettings.ZoomControlsEnabled = true;
            googleMap.UiSettings.CompassEnabled = true;
            googleMap.UiSettings.MyLocationButtonEnabled = true;

            if(ViewModel != null && ViewModel.Location != null)
            {
                AddMarkToMap(new LatLng(ViewModel.Location.Latitude, ViewModel.Location.Longitude));
            }

            googleMap.MapLongClick += (s, e) =>
            {
                MapLongClick(e);
            };

        }

        private void MapLongClick(GoogleMap.MapLongClickEventArgs e)
        {
            // Sends the long-pressed point to the view model as a new Location. The marker is
            // redrawn later, when SetCoordinates is raised.
            ViewModel.SetLocationCommand.ExecuteAsync(new Location( e.Point.Latitude, e.Point.Longitude));
        }

        private void CenterPosition(LatLng position)
        {
            if (googleMap != null)
            {
                // Animates to zoom level 15 over 500 milliseconds, with no completion callback.
                googleMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(position, 15), 500, null);
            }
        }

        private void AddMarkToMap(LatLng position, double? accuracy = null)
        {
            if (googleMap != null)
            {
                // Clearing first keeps at most one marker and one accuracy circle on the map.
                googleMap.Clear();
                var markerOptions = new MarkerOptions();
                markerOptions.SetPosition(position)
                    .SetTitle("")
                    .SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueRed));
                googleMap.AddMarker(markerOptions);

                // The circle's radius is the accuracy in metres, so an accuracy of 20 draws a
                // circle 20 m in radius. A stroke width of 0 leaves only the fill colour visible.
                if(accuracy != null)
                {
                    var circleOptions = new CircleOptions();
                    circleOptions.InvokeCenter(new LatLng(position.Latitude, position.Longitude));
                    circleOptions.InvokeRadius((double)accuracy);
                    var colorArgb = ContextCompat.GetColor(BaseContext, Resource.Color.accuracy_circle);
                    circleOptions.InvokeFillColor(new Color(colorArgb));
                    circleOptions.InvokeStrokeColor(new Color(colorArgb));
                    circleOptions.InvokeStrokeWidth(0);
                    googleMap.AddCircle(circleOptions);
                }
                
            }
        }

    }

}
