using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Coordinates : IBinarySerializable
    {
        /// <summary>
        /// Returns the horizontal accuracy, as measured in meters.
        /// </summary>
        [JsonProperty(PropertyName = "accuracy")]
        public double Accuracy { get; set; }

        /// <summary>
        /// If the device supports it, this will be an estimate of the meters above sea level.
        /// </summary>
        [JsonProperty(PropertyName = "altitude")]
        public double Altitude { get; set; }

        /// <summary>
        /// If the device supports it, this will be the estimated level of accuracy for the altitude member, as measured in meters.
        /// </summary>
        [JsonProperty(PropertyName = "altitudeAccuracy")]
        public double AltitudeAccuracy { get; set; }

        /// <summary>
        /// If the device supports it, this will be the direction the device is moving, relative to true north.
        /// </summary>
        [JsonProperty(PropertyName = "heading")]
        public double Heading { get; set; }

        /// <summary>
        /// Gets the latitude of the location, in degrees.
        /// </summary>
        [JsonProperty(PropertyName = "latitude")]
        public double Latitude { get; set; }

        /// <summary>
        /// Gets the longitude of the location, in degrees.
        /// </summary>
        [JsonProperty(PropertyName = "longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// If the device supports, this will be the device's current ground speed in meters per second.
        /// </summary>
        [JsonProperty(PropertyName = "speed")]
        public double Speed { get; set; }

        #region IBinarySerializable Members

        public void Read(BinaryReader reader)
        {
            Accuracy = reader.ReadDouble();
            Altitude = reader.ReadDouble();
            AltitudeAccuracy = reader.ReadDouble();
            Heading = reader.ReadDouble();
            Latitude = reader.ReadDouble();
            Longitude = reader.ReadDouble();
            Speed = reader.ReadDouble();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Accuracy);
            writer.Write(Altitude);
            writer.Write(AltitudeAccuracy);
            writer.Write(Heading);
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Speed);
        }

        #endregion
    }
}
