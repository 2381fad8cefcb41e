// Stand-in for the Plugin.Geolocator package (not served here; this machine has no GPS): only the members that
// Nortetec calls. The device position is the setting NORTETEC_POSITION ("latitude,longitude", invariant culture);
// while it is unset there is no position: geolocation reports itself disabled and GetPositionAsync fails.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; } = true;
    }

    public interface IGeolocator
    {
        event EventHandler<PositionEventArgs> PositionChanged;

        double DesiredAccuracy { get; set; }

        bool IsListening { get; }

        bool SupportsHeading { get; }

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);

        Task<bool> StartListeningAsync(TimeSpan minTime, double minDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);

        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new SettingGeolocator();
    }

    /// <summary>Reports the position that the setting NORTETEC_POSITION holds.</summary>
    class SettingGeolocator : IGeolocator
    {
        public event EventHandler<PositionEventArgs> PositionChanged;

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        /// <summary>
        /// Fixed at false whatever the device, where Plugin.Geolocator asks the platform whether a
        /// heading sensor is present.
        /// </summary>
        public bool SupportsHeading => false;

        /// <summary>
        /// Always true here, even with NORTETEC_POSITION unset, while the plugin reports whether
        /// the device has a location provider.
        /// </summary>
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => ReadPosition() != null;

        /// <summary>
        /// The timeout and includeHeading arguments are ignored: the call answers at once or
        /// throws, where the plugin waits for a fix up to the timeout.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            var position = ReadPosition();
            if (position == null)
                throw new InvalidOperationException("No position: the setting NORTETEC_POSITION is not set.");
            return Task.FromResult(position);
        }

        /// <summary>Reports the current position at once, as a listener does with its first fix.</summary>
        public Task<bool> StartListeningAsync(TimeSpan minTime, double minDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            // minTime, minDistance and listenerSettings are ignored and only this one event is
            // raised, whereas the plugin keeps raising PositionChanged as later fixes arrive.
            IsListening = true;
            var position = ReadPosition();
            if (position != null)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        static Position ReadPosition()
        {
            var parts = (Environment.GetEnvironmentVariable("NORTETEC_POSITION") ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                return new Position { Latitude = latitude, Longitude = longitude };
            return null;
        }
    }
}
