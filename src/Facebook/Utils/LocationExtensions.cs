/*
 * Provides geographic helpers: great-circle distance in meters using the haversine formula on a
 * spherical Earth, a road-map image URI centred on a coordinate, and conversions between meters,
 * kilometers, miles and yards. Distances come back in meters, which callers pass to the conversion
 * methods. DistanceToDisplay picks miles or kilometers from the current thread's culture.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Threading;

namespace Facebook.Utils
{
    public static class LocationExtensions
    {
        //https://en.wikipedia.org/wiki/Earth
        private const double EarthRadiusInMeters = 6.371E6;

        public static double GetDistance(this GeoCoordinate cordinates, double latitude, double longitude)
        {
            return GetDistance(cordinates.Latitude, cordinates.Longitude, latitude, longitude);
        }

        public static Uri GetMapImage(this GeoCoordinate coord, int height, int width, bool labelFlag = false, string label = "")
        {
            // A latitude or longitude of exactly 0 is treated as having no location, so points on
            // the equator or the prime meridian also get no image.
            if (coord == null || coord.IsUnknown || coord.Latitude == 0 || coord.Longitude == 0)
            {
                return null;
            }

            // Placeholders {0},{1} are the latitude and longitude of the map centre, at zoom level
            // 16. {2},{3} are the width, then the height.
            string url = "http://dev.virtualearth.net/REST/v1/Imagery/Map/Road/{0},{1}/16?mapSize={2},{3}&mapVersion=v1&key=YOUR_BING_MAPS_KEY";

            if (labelFlag)
            {
                // This template also places a pushpin at the same point, with the escaped label
                // filling {4}.
                url = "http://dev.virtualearth.net/REST/v1/Imagery/Map/Road/{0},{1}/16?mapSize={2},{3}&pp={0},{1};21;{4}&mapVersion=v1&key=YOUR_BING_MAPS_KEY";
            }
            // Invariant culture keeps a period as the decimal separator in the coordinates
            // whatever the user's culture. A null label becomes empty.
            Uri uri = new Uri(string.Format(CultureInfo.InvariantCulture, url, coord.Latitude, coord.Longitude, width, height, Uri.EscapeDataString(label ?? string.Empty)), UriKind.Absolute);
            return uri;
        }

        public static double GetDistance(double lat1, double long1, double lat2, double long2)
        {
            // http://en.wikipedia.org/wiki/Haversine_formula
            double latDelta = (lat2 - lat1).ConvertToRadians();
            // Deltas are converted to radians because Math.Sin and Math.Cos take radians.
            double longDelta = (long2 - long1).ConvertToRadians();

            // Intermediate result a.
            double a = Math.Pow(Math.Sin(latDelta / 2), 2) + Math.Cos(lat1.ConvertToRadians())* Math.Cos(lat2.ConvertToRadians()) * Math.Pow(Math.Sin(longDelta / 2), 2);

            // Intermediate result c (great circle distance in Radians).
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            // c is the central angle between the points. Two points one degree of latitude apart
            // give c ≈ 0.01745, or about 111,195 meters.
            double result = EarthRadiusInMeters * c; // result in meters
            return result;
        }

        public static double ToKilometers(this double meters)
        {
            return meters / 1000;
        }

        public static double ToMiles(this double meters)
        {
            return meters / 1609.344;
        }

        public static double ToYards(this double miles)
        {
            // The input is treated as miles, not meters, so 1 gives 1760.
            return miles * 1760;
        }

        public static double ToMeters(this double kilometers)
        {
            return kilometers * 1000;
        }

        /// <summary>
        /// Only the exact culture name en-US gets miles; every other culture, including other
        /// English ones, gets kilometers. For example, 5000 gives about 3.107 miles or 5
        /// kilometers.
        /// </summary>
        public static double DistanceToDisplay(this int meters)
        {
            // Miles for US all other countries distance in Km
            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
            {
                return meters.ToMiles();
            }
            else
            {
                return meters.ToKilometers();
            }
        }

        public static double ToKilometers(this int meters)
        {
            // Dividing by 1000.0 keeps the fraction; integer division would turn 1500 into 1.
            return meters / 1000.0d;
        }

        public static double ToMiles(this int meters)
        {
            return meters / 1609.344;
        }

        public static double ToYards(this int miles)
        {
            return miles * 1760d;
        }

        private static double ConvertToRadians(this double degrees)
        {
            return (Math.PI * degrees) / 180;
        }
    }
}
