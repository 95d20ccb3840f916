// Stand-in for the phone's System.Device.Location: a coordinate, and a position watcher that reports a stand-in
// position (GeoCoordinateWatcher.StandInLocation, or PHONE_LOCATION="lat,lon").
using System;

namespace System.Device.Location
{
    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate()
        {
            Latitude = double.NaN;
            Longitude = double.NaN;
        }

        /// <summary>
        /// This stub does no range check, unlike the library's GeoCoordinate, which throws
        /// ArgumentOutOfRangeException for a latitude outside -90..90 or a longitude outside
        /// -180..180.
        /// </summary>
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

        public bool Equals(GeoCoordinate other)
        {
            return other != null && Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeoCoordinate);
        }

        public override int GetHashCode()
        {
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public override string ToString()
        {
            return IsUnknown ? "Unknown" : Latitude.ToString(Globalization.CultureInfo.InvariantCulture) + ", " + Longitude.ToString(Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Device.Location
{
    public enum GeoPositionStatus
    {
        Ready,
        Disabled = 3
    }

    public enum GeoPositionPermission
    {
        Granted = 1
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T position)
        {
            Timestamp = timestamp;
            Location = position;
        }

        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    /// <summary>Start reports Ready and then the stand-in position; Stop reports Disabled.</summary>
    public class GeoCoordinateWatcher : IDisposable
    {
        private static GeoCoordinate standInLocation;

        public GeoCoordinateWatcher()
        {
            Status = GeoPositionStatus.Disabled;
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);
        }

        /// <summary>The position every watcher reports (default: PHONE_LOCATION, else 47.6205, -122.3493).</summary>
        public static GeoCoordinate StandInLocation
        {
            get
            {
                if (standInLocation == null)
                {
                    string[] parts = (Environment.GetEnvironmentVariable("PHONE_LOCATION") ?? "47.6205,-122.3493").Split(',');
                    standInLocation = new GeoCoordinate(
                        double.Parse(parts[0], Globalization.CultureInfo.InvariantCulture),
                        double.Parse(parts[1], Globalization.CultureInfo.InvariantCulture));
                }
                return standInLocation;
            }
            set { standInLocation = value; }
        }

        public double MovementThreshold { get; set; }

        public GeoPositionPermission Permission
        {
            // This stub always reports Granted, unlike the phone's watcher, which can also report
            // Unknown or Denied.
            get { return GeoPositionPermission.Granted; }
        }

        public GeoPositionStatus Status { get; private set; }

        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        /// <summary>
        /// In this stub, both events are raised before Start returns and the status goes straight
        /// to Ready, unlike the phone's watcher, which starts in the background and passes through
        /// Initializing first.
        /// </summary>
        public void Start()
        {
            Status = GeoPositionStatus.Ready;
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, StandInLocation);
            var statusHandler = StatusChanged;
            if (statusHandler != null)
            {
                statusHandler(this, new GeoPositionStatusChangedEventArgs(Status));
            }
            var positionHandler = PositionChanged;
            if (positionHandler != null)
            {
                positionHandler(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public void Stop()
        {
            Status = GeoPositionStatus.Disabled;
            var statusHandler = StatusChanged;
            if (statusHandler != null)
            {
                statusHandler(this, new GeoPositionStatusChangedEventArgs(Status));
            }
        }
    }
}
