// Stand-in for Android.Gms.Maps and Android.Gms.Maps.Model (Xamarin.GooglePlayServices.Maps):
// a GoogleMap that holds the markers added to it and calls its listeners. There is no map to
// draw; ClickMarker is the host's touch on a marker.
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public class GoogleMap
    {
        private IOnMarkerClickListener _markerClickListener;
        private IOnMapClickListener _mapClickListener;
        private readonly List<Marker> _markers = new List<Marker>();

        public UiSettings UiSettings { get; } = new UiSettings();

        public IReadOnlyList<Marker> Markers => _markers;

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => _markerClickListener = listener;
        public void SetOnMapClickListener(IOnMapClickListener listener) => _mapClickListener = listener;

        public void Clear() => _markers.Clear();

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            _markers.Add(marker);
            return marker;
        }

        /// <summary>A tap on a marker: the marker click listener decides; if none consumes it, the map is clicked.</summary>
        public void ClickMarker(Marker marker)
        {
            // When no listener consumes the tap, this stub calls the map click listener at the
            // marker's position, unlike the Maps SDK, where a marker tap never reaches OnMapClick.
            if (_markerClickListener == null || !_markerClickListener.OnMarkerClick(marker))
            {
                _mapClickListener?.OnMapClick(marker.Position);
            }
        }

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }

        public interface IOnMapClickListener
        {
            void OnMapClick(LatLng point);
        }
    }

    public class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor
    {
        public BitmapDescriptor(Graphics.Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Graphics.Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Graphics.Bitmap image) => new BitmapDescriptor(image);
    }

    public class MarkerOptions
    {
        internal LatLng Position;
        internal BitmapDescriptor Icon;
        internal string Title;

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        /// <summary>
        /// Draggable, Anchor and InvokeZIndex keep no value in this stub, so markers carry no drag
        /// flag, anchor or z-index, unlike the Maps SDK.
        /// </summary>
        public MarkerOptions Draggable(bool draggable) => this;
        public MarkerOptions Anchor(float u, float v) => this;
        public MarkerOptions InvokeZIndex(float zIndex) => this;
    }

    public class Marker
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Icon = options.Icon;
            Title = options.Title;
        }

        public LatLng Position { get; }
        public BitmapDescriptor Icon { get; }
        public string Title { get; }
    }
}
