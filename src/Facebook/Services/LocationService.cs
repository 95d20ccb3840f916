namespace Facebook.Services
{
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Globalization;
    using Facebook.Common;
    using Facebook.Models;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using System.Windows;
    using System.Windows.Navigation;
    using Api;

    public class LocationService
    {
        private static LocationService locationServiceInstance;
        private readonly List<string> indeterminatePages = new List<string> { "/Views/PostComments.xaml" };
        private readonly object locationHandlerSync = new object();
        private readonly List<string> placesPages = new List<string>
        {
            "/Views/Places.xaml", 
            "/Views/PlaceDetail.xaml", 
            "/Views/PlaceMap.xaml", 
            "/Views/PlaceCheckIn.xaml", 
            "/Views/NewPlace.xaml", 
            "/Views/NewPost.xaml", 
            "/Views/NewAlbum.xaml"
        };
        private readonly List<string> setCurrentLocationPages = new List<string> { "/Views/NewPost.xaml", "/Views/Places.xaml", "/Views/PlaceDetail.xaml" };
        private GeoCoordinateWatcher geoWatcher = new GeoCoordinateWatcher { MovementThreshold = 300 };
        private GeoCoordinate lastLocation = new GeoCoordinate(0, 0);
        private DateTime lastLocationPublishedDateTime = DateTime.MinValue;
        private bool isWatching;
        private EventHandler locationUpdated;
        /// <summary>
        /// The root frame
        /// </summary>
        private PhoneApplicationFrame rootFrame;
        private bool isStarted;

        private LocationService()
        {
            // This is the first time running the app or starting up after the user killed the application from the
            // multitask manager - update location information from settings.
            if (PhoneApplicationService.Current.StartupMode == StartupMode.Launch && AppAndUserSettings.UserSettings != null
                && AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                // Check for stale location information
                if (DateTime.UtcNow - AppAndUserSettings.UserSettings.LastLocationDate <
                    TimeSpan.FromMinutes(AppAndUserSettings.UserSettings.CacheExpirationInMinutes))
                {
                    try
                    {
                        // use the last known cached position
                        Location = new GeoCoordinate(AppAndUserSettings.UserSettings.LastLatitude, AppAndUserSettings.UserSettings.LastLongitude);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Error restoring location information from settings: " + ex.ToString());
                    }
                }
            }
        }


        public event EventHandler LocationUpdated
        {
            add
            {
                lock (this.locationHandlerSync)
                {
                    this.locationUpdated += value;

                    // if we already have a location, notify the subscriber
                    // of this change.
                    if (!HasLocation || !this.isWatching)
                    {
                        return;
                    }

                    this.lastLocationPublishedDateTime = DateTime.UtcNow;
                    value(this, EventArgs.Empty);
                }
            }
            remove
            {
                lock (this.locationHandlerSync)
                {
                    if (this.locationUpdated != null)
                    {
                        this.locationUpdated -= value;
                    }
                }
            }
        }

        public static LocationService Current
        {
            get
            {
                if (locationServiceInstance == null)
                {
                    locationServiceInstance = new LocationService();
                }

                return locationServiceInstance;
            }
        }

        public bool HasLocation
        {
            get
            {
                return this.lastLocation.Latitude != 0 && !double.IsNaN(this.lastLocation.Latitude)
                       && this.Status != GeoPositionStatus.Disabled && this.SensorsEnabled;
            }
        }
        /// <summary>
        /// Gets or sets the last location.
        /// </summary>
        /// <value>The last location.</value>
        public GeoCoordinate Location
        {
            get { return this.lastLocation; }
            set
            {
                lock (this.locationHandlerSync)
                {
                    this.lastLocation = value;

                    // if we already have a location, notify the subscriber
                    // of this change.
                    if (!HasLocation || !this.isWatching)
                    {
                        return;
                    }

                    AppAndUserSettings.UserSettings.LastLatitude = this.lastLocation.Latitude;
                    AppAndUserSettings.UserSettings.LastLongitude = this.lastLocation.Longitude;
                    AppAndUserSettings.UserSettings.LastLocationDate = DateTime.UtcNow;

                    if (DateTime.UtcNow - this.lastLocationPublishedDateTime  <= Constants.Places.LocationExpiration)
                    {
                        return;
                    }

                    this.lastLocationPublishedDateTime = DateTime.UtcNow;
                    if (this.locationUpdated != null)
                    {
                        this.locationUpdated(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool SensorsEnabled
        {
            get
            {
                bool enabled = false;
                if (this.geoWatcher != null)
                {
                    enabled = this.geoWatcher.Permission == GeoPositionPermission.Granted;
                }
                return enabled;
            }
        }
        /// <summary>
        /// Gets the current status of the location service
        /// </summary>
        /// <value>The status.</value>
        public GeoPositionStatus Status { get; set; }

        public Uri GetMapImage(GeoCoordinate coord, int height, int width)
        {
            if (coord == null || coord.IsUnknown || coord.Latitude == 0 || coord.Longitude == 0)
            {
                return null;
            }

            var mapImage = new Uri(string.Format(CultureInfo.InvariantCulture, @"http://dev.virtualearth.net/REST/v1/Imagery/Map/Road/{0},{1}/16?mapSize={2},{3}&mapVersion=v1&key=YOUR_BING_MAPS_KEY", coord.Latitude, coord.Longitude, width, height), UriKind.Absolute);
            return mapImage;
        }

        public void StartService()
        {
            if (!isStarted)
            {
                Log.Write("Starting location service...");
                this.rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;

                if (this.rootFrame == null)
                {
                    return;
                }

                this.rootFrame.Navigating -= this.RootFrameNavigating;
                this.rootFrame.Navigated -= this.RootFrameNavigated;
                this.rootFrame.Obscured -= this.RootFrameObscured;
                this.rootFrame.Unobscured -= this.RootFrameUnobscured;

                this.rootFrame.Navigating += this.RootFrameNavigating;
                this.rootFrame.Navigated += this.RootFrameNavigated;
                this.rootFrame.Obscured += this.RootFrameObscured;
                this.rootFrame.Unobscured += this.RootFrameUnobscured;

                this.isStarted = true;
            }
            this.ToggleGeoWatcher(this.rootFrame.Source);
        }

        private void GeoWatcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            if (this.geoWatcher.Status == GeoPositionStatus.Ready)
            {
                Location = e.Position.Location;
            }
        }
        /// <summary>
        /// This will update the status of the location service.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GeoPositionStatusChangedEventArgs"/> instance containing the event data.</param>
        private void GeoWatcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            this.Status = e.Status;
        }

        private void ResetGeoWatcher()
        {
            if (this.geoWatcher != null)
            {
                this.geoWatcher.Stop();
                this.geoWatcher.StatusChanged -= GeoWatcher_StatusChanged;
                this.geoWatcher.PositionChanged -= GeoWatcher_PositionChanged;
                this.geoWatcher.Dispose();
                this.geoWatcher = null;
            }

            this.geoWatcher = new GeoCoordinateWatcher { MovementThreshold = 300 };
            // Add event handlers
            this.geoWatcher.StatusChanged += GeoWatcher_StatusChanged;
            this.geoWatcher.PositionChanged += GeoWatcher_PositionChanged;

            this.isWatching = false;
        }

        /// <summary>
        /// Handles the Navigated event of the RootFrame.If we are on a location
        /// screen, we might need to set our location for that screen (such as "checkin here").
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NavigationEventArgs"/> instance containing the event data.</param>
        private void RootFrameNavigated(object sender, NavigationEventArgs e)
        {
            if (!this.setCurrentLocationPages.Contains(e.Uri.OriginalString.Split('?')[0]) || !HasLocation)
            {
                return;
            }

            var coords = new Coordinates() { Latitude = Location.Latitude, Longitude = Location.Longitude };
            FacebookData.Current.Post<StringResponse>("places.setLastLocation", new Dictionary<string, string> { { "coords", FacebookData.Current.Serialize(coords) } }, (results, error, handledError) =>
                {
                    // dont need to do much.  Even if this doesnt work, we will just have our stale
                    // location.  We really dont need to check for an error.
                });
        }


        /// <summary>
        /// This event is triggered whenever a navigation occurs within the application.
        /// Allows us to toggle the GPS system based on our location.
        /// </summary>
        private void RootFrameNavigating(object sender, NavigatingCancelEventArgs e)
        {
            this.ToggleGeoWatcher(e.Uri);
        }

        /// <summary>
        /// Take no location actions if the application is obscured, 
        /// we dont want to drain the battery.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ObscuredEventArgs"/> instance containing the event data.</param>
        private void RootFrameObscured(object sender, ObscuredEventArgs e)
        {
            if (this.geoWatcher != null) this.geoWatcher.Stop();
        }

        /// <summary>
        /// Restarts the geo watcher once the application is fully visible.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RootFrameUnobscured(object sender, EventArgs e)
        {
            if (this.isWatching)
            {
                this.geoWatcher.Start();
            }
        }
        /// <summary>
        /// Determines if the application needs to track the location based on the page URI:
        /// Places pages are included.
        /// </summary>
        /// <param name="uri">The URI.</param>
        private void ToggleGeoWatcher(Uri uri)
        {
            if (uri == null)
            {
                return;
            }

            var pageName = uri.OriginalString.Split('?')[0];
            if (AppAndUserSettings.UserSettings.AllowLocationAccess)
            {
                if (this.placesPages != null && this.placesPages.Contains(pageName) || (uri.OriginalString.Contains("IsCheckinmode%3Dtrue") || uri.OriginalString.Contains("?action=Check_In")))
                {
                    this.ResetGeoWatcher();
                    this.geoWatcher.Start();
                    this.isWatching = true;

                }
                else
                {
                    this.StopGeoWatcher();
                }
            }
            else
            {
                this.StopGeoWatcher();
            }
        }

        /// <summary>
        /// This will stop the geo watcher
        /// </summary>
        private void StopGeoWatcher()
        {
            if (this.geoWatcher != null)
            {
                this.geoWatcher.Stop();
                this.geoWatcher.StatusChanged -= GeoWatcher_StatusChanged;
                this.geoWatcher.PositionChanged -= GeoWatcher_PositionChanged;
                this.geoWatcher.Dispose();
                this.geoWatcher = null;
                this.isWatching = false;
            }
        }
    }
}
