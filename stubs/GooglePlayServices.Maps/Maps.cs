// Stand-in for Xamarin.GooglePlayServices.Maps (Android.Gms.Maps, Android.Gms.Maps.Model): no map tiles and no map
// service; the map is ready at once and holds the markers and circles added and the camera's last position.
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Gms.Maps.Model;
using Android.Runtime;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapFragment : Android.App.Fragment
    {
        GoogleMap map;
        /// <summary>
        /// The callback runs at once, inside this call, and later calls get the same map, whereas
        /// Google Maps calls OnMapReady back on the main thread once the map is ready.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(map ??= new GoogleMap());
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        internal GoogleMap() { }
        public UiSettings UiSettings { get; } = new UiSettings();
        public List<MarkerOptions> Markers { get; } = new List<MarkerOptions>();
        public List<CircleOptions> Circles { get; } = new List<CircleOptions>();
        public LatLng CameraTarget { get; private set; }
        public float CameraZoom { get; private set; }
        /// <summary>
        /// Nothing in this stub raises MapLongClick, whereas Google Maps raises it when the user
        /// long-presses the map.
        /// </summary>
        public event EventHandler<MapLongClickEventArgs> MapLongClick;

        public void Clear() { Markers.Clear(); Circles.Clear(); }
        /// <summary>
        /// The returned Marker is empty and tied to nothing, unlike Google Maps, whose Marker can
        /// be moved, changed or removed.
        /// </summary>
        public Marker AddMarker(MarkerOptions options) { Markers.Add(options); return new Marker(); }
        public Circle AddCircle(CircleOptions options) { Circles.Add(options); return new Circle(); }
        public void MoveCamera(CameraUpdate update) { CameraTarget = update.Target; CameraZoom = update.Zoom; }
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);
        /// <summary>
        /// The duration and callback are ignored: the camera jumps at once and neither OnFinish nor
        /// OnCancel is called, unlike Google Maps, which animates and then reports one of them.
        /// </summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback) => MoveCamera(update);

        public interface ICancelableCallback : IJavaObject { void OnCancel(); void OnFinish(); }

        public class MapLongClickEventArgs : EventArgs
        {
            public MapLongClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool CompassEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        internal LatLng Target { get; }
        internal float Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(latLng, zoom);
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public sealed class Marker : Java.Lang.Object { }
    public sealed class Circle : Java.Lang.Object { }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(float hue) { Hue = hue; }
        public float Hue { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0, HueOrange = 30, HueYellow = 60, HueGreen = 120, HueAzure = 210, HueBlue = 240;
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor(HueRed);
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor(hue);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public sealed class CircleOptions : Java.Lang.Object
    {
        public LatLng Center { get; private set; }
        public double Radius { get; private set; }
        public int FillColor { get; private set; }
        public int StrokeColor { get; private set; }
        public float StrokeWidth { get; private set; }
        public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
        public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
        public CircleOptions InvokeFillColor(int color) { FillColor = color; return this; }
        public CircleOptions InvokeStrokeColor(int color) { StrokeColor = color; return this; }
        public CircleOptions InvokeStrokeWidth(float width) { StrokeWidth = width; return this; }
    }
}
