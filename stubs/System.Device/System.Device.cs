// Stand-in for the framework's System.Device (the Windows location API), which Mono lacks: a
// location device, so this plain stand-in has no fix. Only the tests load it; the program
// compiles against, and on Windows runs with, the real assembly (see README.md).
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate()
        {
            Latitude = double.NaN;
            Longitude = double.NaN;
        }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }

        public static bool operator ==(GeoCoordinate left, GeoCoordinate right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return ReferenceEquals(left, right);
            return left.Latitude.Equals(right.Latitude) && left.Longitude.Equals(right.Longitude);
        }

        public static bool operator !=(GeoCoordinate left, GeoCoordinate right)
        {
            return !(left == right);
        }
    }

    public class GeoPosition<T>
    {
        public T Location { get; set; }
    }

    /// <summary>A watcher with no location device: it never gets a fix.</summary>
    public class GeoCoordinateWatcher
    {
        public GeoCoordinateWatcher()
        {
            Position = new GeoPosition<GeoCoordinate> { Location = GeoCoordinate.Unknown };
        }

        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            return false;
        }
    }
}
