// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): own code written from the app's
// calls, not the vendor's. A headless map renderer: it holds its pins and settings, and moving it to a
// region sets the visible region and raises CameraChanged with the new camera, as the real map does.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => Latitude + ", " + Longitude;
    }

    public struct Distance
    {
        Distance(double meters) { Meters = meters; }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public class MapSpan
    {
        public MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
    }

    public class CameraPosition
    {
        public CameraPosition(Position target) { Target = target; }

        public Position Target { get; }
    }

    public class CameraChangedEventArgs : EventArgs
    {
        public CameraChangedEventArgs(CameraPosition position) { Position = position; }

        public CameraPosition Position { get; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }
        public bool HasZoomEnabled { get; set; } = true;
        public bool IsShowingUser { get; set; }

        /// <summary>The region shown (null until the map is first moved).</summary>
        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<CameraChangedEventArgs> CameraChanged;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            CameraChanged?.Invoke(this, new CameraChangedEventArgs(new CameraPosition(mapSpan.Center)));
        }
    }
}
