// Stand-in for the Plugin.Geolocator package (not served here): own code written from the app's calls,
// not the vendor's. The device's GPS: its fix is the position the host or a test sets; without one,
// GetPositionAsync fails as a device without a fix does.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occurred: " + error) { Error = error; }

        public GeolocationError Error { get; }
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        public static DeviceGeolocator Current { get; } = new DeviceGeolocator();
    }

    public class DeviceGeolocator
    {
        /// <summary>Host side: the device's current fix (null: no fix).</summary>
        public Position Position { get; set; }

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            var fix = Position;
            if (fix == null) throw new GeolocationException(GeolocationError.PositionUnavailable);
            return Task.FromResult(new Position(fix.Latitude, fix.Longitude));
        }
    }
}
