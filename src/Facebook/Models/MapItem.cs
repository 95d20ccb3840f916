/*
 * Plain map-entry holder with a GeoCoordinate, image URI, name and doubles X and Y, without
 * serialization.
 */
using System;
using System.Device.Location;

namespace Facebook.Models
{
    public class MapItem
    {
        public GeoCoordinate Coordinates { get; set; }

        public Uri ImageURL { get; set; }

        public string Name { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
