/*
 * Computes great-circle distances and the corners of a map span, groups charging stations into
 * on-screen pin clusters, and derives zoom spans from them. Both GetClusteredPins overloads work
 * the same way. They project each point onto device-independent screen units for the given region.
 * Each point then joins the first cluster whose anchor lies within a platform-dependent box, or
 * else starts a new cluster anchored at itself. Clusters with several members are finally moved to
 * the centre of their members' bounding box. The second overload regroups the members of an
 * earlier result. The only shared state is the two readonly cluster radii.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Nortetec.Controls;
using Nortetec.Enums;
using Nortetec.Models;

namespace Nortetec.Helper
{
  public static class MapHelper
  {
    /// <summary>
    /// These are half-widths of the clustering box, in device-independent units. iOS uses 30 by 45
    /// and other platforms 40 by 60. Tablets scale both by 1.5, so an Android tablet uses 60 by 90.
    /// </summary>
    private static readonly double _clusterRadiusX = (Device.RuntimePlatform == Device.iOS ? 30 : 40) * (Device.Idiom == TargetIdiom.Tablet ? 1.5 : 1);
    private static readonly double _clusterRadiusY = (Device.RuntimePlatform == Device.iOS ? 45 : 60) * (Device.Idiom == TargetIdiom.Tablet ? 1.5 : 1);

    public static double CalculateDistanceInKM(double latitude1, double longitude1, double latitude2, double longitude2)
    {
      double theta = longitude1 - longitude2;
      // Spherical law of cosines: the central angle between the two points, in radians.
      double distance = Math.Acos(Math.Sin(Deg2Rad(latitude1)) * Math.Sin(Deg2Rad(latitude2)) + Math.Cos(Deg2Rad(latitude1)) * Math.Cos(Deg2Rad(latitude2)) * Math.Cos(Deg2Rad(theta)));

      // Radians are turned into degrees, then into nautical miles (60 per degree), statute miles
      // (×1.1515) and kilometres (×1.609344). One degree along a meridian therefore gives about
      // 111.19 km.
      return (Rad2Deg(distance) * 60 * 1.1515) * 1.609344;
    }

    public static double CalculateDistanceInKM(Position position1, Position position2)
    {
      return CalculateDistanceInKM(position1.Latitude, position1.Longitude, position2.Latitude, position2.Longitude);
    }

    public static double CalculateDistanceInKM(MapSpan region)
    {
      // Returns the length of the span's diagonal, from the bottom left corner to the top right.
      var center = region.Center;
      var latitudeDegrees = region.LatitudeDegrees / 2;
      var longitudeDegrees = region.LongitudeDegrees / 2;
      var leftLong = center.Longitude - longitudeDegrees;
      var rightLong = center.Longitude + longitudeDegrees;
      var bottomLat = center.Latitude - latitudeDegrees;
      var topLat = center.Latitude + latitudeDegrees;

      return CalculateDistanceInKM(bottomLat, leftLong, topLat, rightLong);
    }

    public static Position GetMapSpanTopLeft(this MapSpan region)
    {
      // A null region yields the default Position, latitude 0 and longitude 0.
      Position topLeft = new Position();
      if (region != null)
      {
        var center = region.Center;
        var latitudeDegrees = region.LatitudeDegrees / 2;
        var longitudeDegrees = region.LongitudeDegrees / 2;
        var leftLong = center.Longitude - longitudeDegrees;
        var topLat = center.Latitude + latitudeDegrees;
        topLeft = new Position(topLat, leftLong);
      }
      return topLeft;
    }

    public static Position GetMapSpanBottomRight(this MapSpan region)
    {
      // A null region yields the default Position, latitude 0 and longitude 0.
      Position bottomRight = new Position();
      if (region != null)
      {
        var center = region.Center;
        var latitudeDegrees = region.LatitudeDegrees / 2;
        var longitudeDegrees = region.LongitudeDegrees / 2;
        var rightLong = center.Longitude + longitudeDegrees;
        var bottomLat = center.Latitude - latitudeDegrees;
        bottomRight = new Position(bottomLat, rightLong);
      }
      return bottomRight;
    }

    public static List<CustomPin> GetClusteredPins(List<ChargingStation> stations, MapSpan region)
    {
      var clusteredStations = new List<CustomPin>();

      if (stations != null && region != null)
      {
        var center = region.Center;
        var leftLong = center.Longitude - (region.LongitudeDegrees / 2);
        var bottomLat = center.Latitude - (region.LatitudeDegrees / 2);
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        var screenWidth = displayInfo.Width / displayInfo.Density;
        var screenHeight = displayInfo.Height / displayInfo.Density;

        // Sorts the caller's list in place by id. This makes the greedy grouping below depend only
        // on which stations are given, not on their order.
        stations.Sort((s1, s2) => s1.nortetec_id.CompareTo(s2.nortetec_id));

        foreach (var station in stations)
        {
          bool inCluster = false;
          // X grows eastward and Y grows northward across the screen size. Y is not flipped to
          // screen direction, but only differences are compared, so clustering is unaffected.
          Point position = new Point
          {
            X = ((screenWidth * (station.coordinates.lon - leftLong)) / region.LongitudeDegrees),
            Y = ((screenHeight * (station.coordinates.lat - bottomLat)) / region.LatitudeDegrees)
          };

          // The first cluster whose anchor box contains the point wins. An anchor's screen
          // coordinates never move, so clusters are not merged with each other later.
          foreach (var cluster in clusteredStations)
          {
            if (position.X <= cluster.ScreenCoordinates.X + _clusterRadiusX
             && position.X >= cluster.ScreenCoordinates.X - _clusterRadiusX
             && position.Y >= cluster.ScreenCoordinates.Y - _clusterRadiusY
             && position.Y <= cluster.ScreenCoordinates.Y + _clusterRadiusY)
            {
              cluster.IsCluster = true;
              // is_Active value 0 maps to Troubled, every other value to Station.
              cluster.ClusteredPins.Add(new CustomPin(station.nortetec_id, (station.is_Active.value == (int)ActiveState.Troubled) ? CustomPinType.Troubled : CustomPinType.Station, new Position(station.coordinates.lat, station.coordinates.lon)));
              // Once a cluster holds several members, its own type becomes Station even if the
              // members are Troubled. Each member keeps its own type.
              cluster.Type = CustomPinType.Station;
              inCluster = true;
              break;
            }
          }

          if (!inCluster)
          {
            // A new single-member cluster. Its member is a separate pin with the same id, type and
            // position, so later merges do not change the member.
            clusteredStations.Add(new CustomPin()
            {
              Id = station.nortetec_id,
              IsCluster = false,
              ClusteredPins = new List<CustomPin>() { new CustomPin(station.nortetec_id, (station.is_Active.value == (int)ActiveState.Troubled) ? CustomPinType.Troubled : CustomPinType.Station, new Position(station.coordinates.lat, station.coordinates.lon)) },
              Position = new Position(station.coordinates.lat, station.coordinates.lon),
              ScreenCoordinates = position,
              Type = (station.is_Active.value == (int)ActiveState.Troubled) ? CustomPinType.Troubled : CustomPinType.Station
            });
          }
        }

        foreach (var cluster in clusteredStations)
        {
          if (cluster.IsCluster)
          {
            // The position moves to the centre of the members' bounding box. Single pins keep
            // their station position.
            cluster.Position = GetClusterCenterPosition(cluster.ClusteredPins);
          }
        }
      }

      return clusteredStations;
    }

    /// <summary>
    /// Re-clusters existing pins, for example after the region changes. Existing clusters are
    /// flattened into their members, and search pins are dropped. The members are left as they are;
    /// each cluster is a new pin. region must not be null.
    /// </summary>
    public static List<CustomPin> GetClusteredPins(List<CustomPin> pins, MapSpan region)
    {
      var memberPins = new List<CustomPin>();
      var regroupedPins = new List<CustomPin>();

      if (pins != null)
      {
        foreach (var pin in pins)
        { 
          // Only each pin's members are carried over, so an earlier cluster's own position and
          // flag are dropped and rebuilt.
          if (pin.Type != CustomPinType.SearchLocation)
            memberPins.AddRange(pin.ClusteredPins);
        }        
      }

      var center = region.Center;
      var leftLong = center.Longitude - (region.LongitudeDegrees / 2);
      var bottomLat = center.Latitude - (region.LatitudeDegrees / 2);
      var displayInfo = DeviceDisplay.MainDisplayInfo;
      var screenWidth = displayInfo.Width / displayInfo.Density;
      var screenHeight = displayInfo.Height / displayInfo.Density;

      // Sorting by id gives the same grouping as the first overload for the same stations.
      memberPins.Sort((p1, p2) => p1.Id.CompareTo(p2.Id));

      foreach (var pin in memberPins)
      {
        bool inCluster = false;
        Point position = new Point
        {
          X = ((screenWidth * (pin.Position.Longitude - leftLong)) / region.LongitudeDegrees),
          Y = ((screenHeight * (pin.Position.Latitude - bottomLat)) / region.LatitudeDegrees)
        };

        foreach (var cluster in regroupedPins)
        {
          if (position.X <= cluster.ScreenCoordinates.X + _clusterRadiusX
           && position.X >= cluster.ScreenCoordinates.X - _clusterRadiusX
           && position.Y >= cluster.ScreenCoordinates.Y - _clusterRadiusY
           && position.Y <= cluster.ScreenCoordinates.Y + _clusterRadiusY)
          {
            cluster.IsCluster = true;
            cluster.ClusteredPins.Add(pin);
            cluster.Type = CustomPinType.Station;
            inCluster = true;
            break;
          }
        }

        if (!inCluster)
        {
          // A copy of the pin becomes a single-member cluster and serves as the anchor for later
          // pins, so the pin itself keeps its own type and position.
          var anchor = new CustomPin(pin.Id, pin.Type, pin.Position);
          anchor.IsCluster = false;
          anchor.ClusteredPins = new List<CustomPin>() { pin };
          anchor.ScreenCoordinates = position;
          regroupedPins.Add(anchor);
        }
      }

      foreach (var pin in regroupedPins)
      {
        if (pin.IsCluster)
        {
          pin.Position = GetClusterCenterPosition(pin.ClusteredPins);
        }
      }

      return regroupedPins;
    }

    public static MapSpan GetClusterMapSpan(List<CustomPin> clusteredPins)
    {
      // With a null list, the result is a zero-size span at 0,0.
      MapSpan zoomSpan = new MapSpan(center: new Position(0, 0), latitudeDegrees: 0, longitudeDegrees: 0);

      if (clusteredPins != null)
      {
        double minLong = double.MaxValue;
        double minLat = double.MaxValue;
        double maxLong = double.MinValue;
        double maxLat = double.MinValue;

        foreach (var pin in clusteredPins)
        {
          minLong = Math.Min(minLong, pin.Position.Longitude);
          maxLat = Math.Max(maxLat, pin.Position.Latitude);
          maxLong = Math.Max(maxLong, pin.Position.Longitude);
          minLat = Math.Min(minLat, pin.Position.Latitude);
        }

        // The Rectangle holds latitude as X and longitude as Y. Its centre therefore gives the
        // midpoint as latitude, longitude, its width is the latitude range and its height is the
        // longitude range.
        var bounds = new Rectangle(minLat, minLong, maxLat - minLat, maxLong - minLong);
        var middle = new Position(bounds.Center.X, bounds.Center.Y);

        var latDegAdjust = bounds.Right - bounds.Left;
        var longDegAdjust = bounds.Bottom - bounds.Top;

        // The span is padded by 20%. Example: pins at latitudes 10 and 12 and longitudes 20 and 23
        // give centre (11, 21.5) with spans 2.4 and 3.6 degrees.
        zoomSpan = new MapSpan(middle, latDegAdjust * 1.2, longDegAdjust * 1.2);
      }

      return zoomSpan;
    }

    /// <summary>
    /// Keeps the stations whose id matches a member of any station pin (not the search or location pin), in chargingStations
    /// order. chargingStations must not be null.
    /// </summary>
    public static List<ChargingStation> GetChargingStationsInCurrentPins(List<ChargingStation> chargingStations, List<CustomPin> pins)
    {
      List<ChargingStation> stations = new List<ChargingStation>();
      List<CustomPin> customPins = new List<CustomPin>();

      if (pins != null)
      {
        foreach (var pin in pins)
        {
          if (pin.Type != CustomPinType.SearchLocation && pin.Type != CustomPinType.Location)
          {
            customPins.AddRange(pin.ClusteredPins);
          }
        }
      }

      // A station is kept at most once, even when several pins share its id, because the filter
      // walks chargingStations.
      stations.AddRange(chargingStations.Where(s => customPins.Select(p => p.Id).ToList().Contains(s.nortetec_id)));

      return stations;
    }

    /// <summary>
    /// Uses the same bounding-box centre as GetClusterMapSpan, not the average of the positions. A
    /// null list yields 0,0.
    /// </summary>
    private static Position GetClusterCenterPosition(List<CustomPin> clusteredPins)
    {
      Position position = new Position();
      if (clusteredPins != null)
      {
        double minLong = double.MaxValue;
        double minLat = double.MaxValue;
        double maxLong = double.MinValue;
        double maxLat = double.MinValue;

        foreach (var pin in clusteredPins)
        {
          minLong = Math.Min(minLong, pin.Position.Longitude);
          maxLat = Math.Max(maxLat, pin.Position.Latitude);
          maxLong = Math.Max(maxLong, pin.Position.Longitude);
          minLat = Math.Min(minLat, pin.Position.Latitude);
        }

        var bounds = new Rectangle(minLat, minLong, maxLat - minLat, maxLong - minLong);

        position = new Position(bounds.Center.X, bounds.Center.Y);
      }

      return position;
    }

    private static double Deg2Rad(double deg)
    {
      return (deg * Math.PI / 180.0);
    }

    private static double Rad2Deg(double rad)
    {
      return rad / Math.PI * 180.0;
    }
  }
}
