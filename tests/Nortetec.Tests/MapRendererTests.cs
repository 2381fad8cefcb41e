/*
 * Attaches MapRenderer to a CustomMap the way the platform does, then sets two pins. One marker
 * must appear per pin, in list order, titled with the pin's id. A station and a cluster get
 * different icons, and clicking a marker raises the map's PinSelected with its pin.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Nortetec.Controls;
using Nortetec.Droid;
using Nortetec.Droid.Renderer;
using Nortetec.Enums;
using Xamarin.Forms.Maps;
using Xunit;

namespace Nortetec.Tests
{
    // 005's map renderer on the Android stand-in, attached to a CustomMap as the platform does.
    public class MapRendererTests
    {
        [Fact]
        public void PinsBecomeMarkersAndAMarkerClickSelectsItsPin()
        {
            TestPlatform.Init();
            var map = new CustomMap();
            var context = new SplashActivity();
            // The renderer is built on a SplashActivity, used as its context.
            var renderer = new MapRenderer(context);
            // The element is set before the pins, so the renderer is already watching when
            // CustomPins changes.
            renderer.SetElement(map);
            var station = new CustomPin(7, CustomPinType.Station, new Position(50.98, 11.32));
            // A cluster pin holding three pins, so its badge has a count to draw.
            var cluster = new CustomPin(8, CustomPinType.Station, new Position(50.97, 11.33))
            {
                IsCluster = true,
                ClusteredPins = new List<CustomPin> { new CustomPin(), new CustomPin(), new CustomPin() }
            };
            CustomPin selected = null;
            // Captures the pin passed with the event, so the click below can be checked.
            map.PinSelected += (sender, pin) => selected = pin;

            map.CustomPins = new List<CustomPin> { station, cluster };

            var markers = renderer.NativeMap.Markers;
            // Marker titles are the pin ids as text, in the same order as CustomPins.
            Assert.Equal(new[] { "7", "8" }, markers.Select(m => m.Title));
            Assert.Equal(50.97, markers[1].Position.Latitude);
            // The station shows the station pin; the cluster shows the Number badge with its count drawn on it.
            SkiaSharp.SKColor[] Drawable(int id) => BitmapFactory.DecodeResource(context.Resources, id).SKBitmap.Pixels;
            Assert.Equal(Drawable(Resource.Drawable.ChargingStation), markers[0].Icon.Bitmap.SKBitmap.Pixels);
            var badge = markers[1].Icon.Bitmap.SKBitmap.Pixels;
            var number = Drawable(Resource.Drawable.Number);
            // The badge has the Number drawable's size.
            Assert.Equal(number.Length, badge.Length);
            // Its pixels differ from the bare drawable, because the cluster's count is drawn on
            // it.
            Assert.NotEqual(number, badge);

            // Clicking the cluster's native marker must hand back the very same CustomPin object.
            renderer.NativeMap.ClickMarker(markers[1]);
            Assert.Same(cluster, selected);
        }
    }
}
