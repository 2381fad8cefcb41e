/*
 * Android renderer for the custom map. It draws the element's custom pins as Google Maps markers
 * with icons chosen by type, and it turns marker taps, map taps and drags into events on the
 * CustomMap element. Icon bitmaps are decoded once per renderer, with a separate drawable set for
 * tablets. Markers are rebuilt whenever CustomPins changes, and once on the first VisibleRegion
 * change. DispatchTouchEvent and the VisibleRegion handler share flags so that a drag reported at
 * finger-up does not raise the region-changed event again on the next region update.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Nortetec.Controls;
using Nortetec.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Android.OS;
using Nortetec.Droid.Renderer;
using Xamarin.Forms.Maps.Android;
using static Android.Content.ClipData;
using Android.Gms.Maps.Model;
using Bitmap = Android.Graphics.Bitmap;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using Xamarin.Essentials;
using Rect = Android.Graphics.Rect;
using Android.Util;

using CustomPin = Nortetec.Controls.CustomPin;
using CustomMap = Nortetec.Controls.CustomMap;
using Nortetec;

[assembly: ExportRenderer(typeof(CustomMap), typeof(Nortetec.Droid.Renderer.MapRenderer))]
namespace Nortetec.Droid.Renderer
{
    public class MapRenderer : Xamarin.Forms.Maps.Android.MapRenderer,
        GoogleMap.IOnMarkerClickListener,
        GoogleMap.IOnMapClickListener
    {
        private Context _context;
        /// <summary>
        /// Set after the first marker pass, so later VisibleRegion changes alone do not redraw.
        /// Nothing here resets it.
        /// </summary>
        private bool _drawn;

        /// <summary>
        /// Holds the last region seen, which is compared with the next one to detect real movement.
        /// It is null until the first VisibleRegion change.
        /// </summary>
        private MapSpan _mapSpan;
        private bool _mapSettingsApplied;
        /// <summary>
        /// Set when DispatchTouchEvent has already raised the region-changed event for a drag. It
        /// is cleared on the next finger-down and after each VisibleRegion update.
        /// </summary>
        private bool _visibleRegionChangedHandled;

        /// <summary>
        /// True between finger-down and finger-up. Region changes during that time are left to the
        /// finger-up check.
        /// </summary>
        private bool _tapInProgress;

        /// <summary>
        /// These are one percent of the screen width and height in pixels. A 1080x2400 screen gives
        /// 10.8 and 24, and a touch moving less than that on both axes counts as a tap.
        /// </summary>
        private double _pixelToleranceX;
        private double _pixelToleranceY;

        private Bitmap _bitmapLocation;
        private Bitmap _bitmapTroubled;
        private Bitmap _bitmapSearchLocation;
        private Bitmap _bitmapStation;
        private Bitmap _bitmapNumber;

        /// <summary>
        /// These are reused buffers for the pointer position at finger-down and finger-up.
        /// </summary>
        private Android.Views.MotionEvent.PointerCoords _downCoords = new Android.Views.MotionEvent.PointerCoords();
        private Android.Views.MotionEvent.PointerCoords _upCoords = new Android.Views.MotionEvent.PointerCoords();

        public MapRenderer(Context context) : base(context)
        {
            _context = context;

            // Images
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                _bitmapLocation = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Location2);
                _bitmapTroubled = BitmapFactory.DecodeResource(Resources, Resource.Drawable.CarTroubled2);
                _bitmapSearchLocation = BitmapFactory.DecodeResource(Resources, Resource.Drawable.SearchLocation2);
                _bitmapStation = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ChargingStation2);
                _bitmapNumber = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Number2);
            }
            else {
                _bitmapLocation = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Location);
                _bitmapTroubled = BitmapFactory.DecodeResource(Resources, Resource.Drawable.CarTroubled);
                _bitmapSearchLocation = BitmapFactory.DecodeResource(Resources, Resource.Drawable.SearchLocation);
                _bitmapStation = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ChargingStation);
                _bitmapNumber = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Number);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                DisplayMetrics displayMetrics = Resources.DisplayMetrics;

                _pixelToleranceX = displayMetrics.WidthPixels / 100.0;
                _pixelToleranceY = displayMetrics.HeightPixels / 100.0;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (NativeMap == null)
            {
                return;
            }

            // This runs on the first property change after NativeMap exists. It registers this
            // renderer as the marker and map click listener, and the flag keeps it from running
            // twice.
            if (!_mapSettingsApplied)
            {
                NativeMap.UiSettings.ZoomControlsEnabled = false;
                NativeMap.UiSettings.MyLocationButtonEnabled = false;
                NativeMap.UiSettings.RotateGesturesEnabled = false;

                NativeMap.SetOnMarkerClickListener(this);
                NativeMap.SetOnMapClickListener(this);
                _mapSettingsApplied = true;
            }

            CustomMap map = (CustomMap)sender;

            // A CustomPins change always redraws. A VisibleRegion change redraws only before the
            // first draw, which gives the initial pass once the map has a region.
            if (e.PropertyName.Equals("CustomPins") || (e.PropertyName.Equals("VisibleRegion") && !_drawn))
            {
                map.FireUpdateStarted();
                // Clear removes every marker, so the full pin list is rebuilt each time, between
                // the started and finished events.
                NativeMap.Clear();

                var customPins = map.CustomPins;
                if (customPins != null)
                {
                    foreach (CustomPin customPin in customPins)
                    {
                        MarkerOptions markerOptions = new MarkerOptions();
                        markerOptions.SetPosition(new LatLng(customPin.Position.Latitude, customPin.Position.Longitude));
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(GetMarkerBitmap(customPin)));
                        // The pin Id, as text, becomes the marker title, which OnMarkerClick
                        // matches to find the pin again.
                        markerOptions.SetTitle(customPin.Id.ToString());
                        markerOptions.Draggable(false);
                        // Location markers are centered on their point and drawn beneath other
                        // pins. Other markers hang with their bottom center on the point and sit
                        // above.
                        if (customPin.Type == CustomPinType.Location)
                        {
                            markerOptions.Anchor(0.5f, 0.5f);
                            markerOptions.InvokeZIndex(0.0f);
                        }
                        else
                        {
                            markerOptions.Anchor(0.5f, 1.0f);
                            markerOptions.InvokeZIndex(1.0f);
                        }

                        NativeMap.AddMarker(markerOptions);
                    }
                }

                _drawn = true;
                map.FireUpdateFinished();
            }

            if (e.PropertyName.Equals("VisibleRegion"))
            {
                if (_mapSpan != null)
                {
                    // Only a changed center or longitude span counts as movement, so a repeated
                    // identical region raises nothing.
                    if (_mapSpan.Center != map.VisibleRegion.Center ||
                        _mapSpan.LongitudeDegrees != map.VisibleRegion.LongitudeDegrees)
                    {
                        if (!_tapInProgress)
                        {
                            if (!_visibleRegionChangedHandled)
                            {
                                map.FireVisibleRegionChanged(false);
                            }
                        }
                    }
                }

                // Clearing the flag here lets a later region change, such as one not caused by
                // touch, raise the event again.
                _visibleRegionChangedHandled = false;
                _mapSpan = map.VisibleRegion;
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                // ActionIndex picks the pointer that caused this down event.
                e.GetPointerCoords(e.ActionIndex, _downCoords);

                _visibleRegionChangedHandled = false;

                _tapInProgress = true;
            }
            if (e.Action == MotionEventActions.Up)
            {
                e.GetPointerCoords(e.ActionIndex, _upCoords);

                // Movement beyond the tolerance on either axis counts as a drag. With a tolerance
                // of 10.8, a down at x=100 and an up at x=115 raises the event, but an up at x=108
                // does not.
                if (!IsInTolerance(_downCoords.X, _upCoords.X, _pixelToleranceX) || !IsInTolerance(_downCoords.Y, _upCoords.Y, _pixelToleranceY))
                {
                    if (!_visibleRegionChangedHandled)
                    {
                        ((CustomMap)Element).FireVisibleRegionChanged(false);

                        _visibleRegionChangedHandled = true;
                    }
                }

                _tapInProgress = false;
            }

            // The event is always passed on, so the map still pans and zooms on its own.
            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Every branch returns true, which consumes the click so the map's default marker behavior
        /// does not run. Location markers and titles with no matching pin deselect instead of
        /// selecting.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            if (Element != null)
            {
                CustomMap customMap = (CustomMap)Element;
                // The lookup compares the marker title against each pin Id converted to text, the
                // same form written when the markers were drawn.
                CustomPin pin = customMap.CustomPins.Find((CustomPin p) => p.Id.ToString().Equals(marker.Title));
                if (pin != null)
                {
                    if(pin.Type == CustomPinType.Location)
                    {
                        customMap.FirePinDeselected();
                        return true;
                    }
                    customMap.FirePinSelected(pin);
                    return true;
                }
                else
                {
                    customMap.FirePinDeselected();
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// A tap on the map that misses every marker clears the selection.
        /// </summary>
        public void OnMapClick(LatLng point)
        {
            if (Element != null)
            {
                ((CustomMap)Element).FirePinDeselected();
            }
        }

        /// <summary>
        /// Location, troubled, search-location and non-cluster station pins return a shared
        /// preloaded bitmap. Clustered stations and any other type fall through to a new bitmap
        /// that draws the pin count over the number icon.
        /// </summary>
        private Bitmap GetMarkerBitmap(CustomPin customPin)
        {
            switch (customPin.Type)
            {
                case CustomPinType.Location:
                    return _bitmapLocation;
                case CustomPinType.Troubled:
                    return _bitmapTroubled;
                case CustomPinType.SearchLocation:
                    return _bitmapSearchLocation;
                case CustomPinType.Station:
                    if (!customPin.IsCluster) return _bitmapStation;
                    break;
            }

            Bitmap toReturn = Bitmap.CreateBitmap(_bitmapNumber.Width, _bitmapNumber.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(toReturn);

            // The canvas is cleared to transparent first, so the icon's own alpha is kept.
            canvas.DrawARGB(0, 0, 0, 0);
            canvas.DrawBitmap(_bitmapNumber, 0, 0, null);

            Paint paint = new Paint()
            {
                AntiAlias = true,
                FakeBoldText = true,
                Color = Config.Colors.ControlColor.ToAndroid(),
                TextAlign = Paint.Align.Center
            };

            // The count of ClusteredPins is drawn for every pin that reaches this point.
            var text = customPin.ClusteredPins.Count.ToString();
            // The bounds are square and use the icon's width. For a 100-pixel-wide icon, the text
            // size is 44, centered horizontally at x=50, with its baseline at 50 plus half the
            // text height so it sits about the middle.
            Rect bounds = new Rect(0, 0, _bitmapNumber.Width, _bitmapNumber.Width);

            paint.TextSize = bounds.Height() * 0.44f;

            Rect textBounds = new Rect();
            paint.GetTextBounds(text, 0, text.Length, textBounds);

            canvas.DrawText(text, bounds.Width() / 2, (bounds.Height() / 2) + (textBounds.Height() / 2), paint);

            return toReturn;
        }

        /// <summary>
        /// This checks an inclusive band around the down position. A down of 100 with a tolerance
        /// of 10.8 accepts ups from 89.2 to 110.8.
        /// </summary>
        private bool IsInTolerance(double down, double up, double tolerance)
        {
            double lowerBound = down - tolerance;
            double upperBound = down + tolerance;

            if (up < lowerBound || up > upperBound)
            {
                return false;
            }

            return true;
        }
    }
}
