// Stand-in for the Xamarin.Forms.Maps package (not served here): Position, Distance, MapSpan, MapType and Map
// with only the members that Nortetec (004) and its Android part (005) call. There is no map renderer here,
// so Map.MoveToRegion sets VisibleRegion itself and raises its property change, as a renderer would after a move.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public enum MapType
    {
        Street
    }

    public sealed class MapSpan
    {
        // Mean length of one degree of latitude (and of longitude at the equator), in metres.
        const double MetersPerDegree = 111320;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Abs(latitudeDegrees), 180);
            LongitudeDegrees = Math.Min(Math.Abs(longitudeDegrees), 360);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>Half the shorter side of the span.</summary>
        public Distance Radius => new Distance(Math.Min(LatitudeDegrees * MetersPerDegree, LongitudeDegrees * MetersPerDegreeOfLongitude(Center.Latitude)) / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, 2 * radius.Meters / MetersPerDegree, 2 * radius.Meters / MetersPerDegreeOfLongitude(center.Latitude));
        }

        /// <summary>A factor above 1 zooms in (a smaller span), below 1 zooms out.</summary>
        public MapSpan WithZoom(double zoomFactor)
        {
            return new MapSpan(Center, LatitudeDegrees / zoomFactor, LongitudeDegrees / zoomFactor);
        }

        static double MetersPerDegreeOfLongitude(double latitude) => Math.Max(MetersPerDegree * Math.Cos(latitude * Math.PI / 180), 1);
    }

    public class Map : View
    {
        public bool IsShowingUser { get; set; }

        public MapType MapType { get; set; }

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
