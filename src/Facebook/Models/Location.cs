/*
 * Holds a place's address and coordinates as JSON-mapped strings and stores them in a fixed binary
 * order. Read consumes the nine strings in the same sequence that Write produces them. ToString
 * builds a short one-line address from the street, city and state.
 */
using System.IO;
using System.Device.Location;
using Facebook.Extensions;
using Newtonsoft.Json;
using System.Text;

namespace Facebook.Models
{
    [JsonObject]
    public class Location : IBinarySerializable
    {
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }

        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Coordinates are kept as strings, exactly as received, with no numeric parsing here.
        /// </summary>
        [JsonProperty(PropertyName = "latitude")]
        public string Latitude { get; set; }

        [JsonProperty(PropertyName = "Longitude")]
        public string Longitude { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        
        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        [JsonProperty(PropertyName = "street")]
        public string Street { get; set; }

        [JsonProperty(PropertyName = "zip")]
        public string Zip { get; set; }

        #region IBinarySerializable Members

        /// <summary>
        /// The binary form carries no field names, so any change to this sequence has to be
        /// mirrored in Write.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            City = reader.ReadString();
            Country = reader.ReadString();
            Id = reader.ReadString();
            Latitude = reader.ReadString();
            Longitude = reader.ReadString();
            Name = reader.ReadString();
            State = reader.ReadString();
            Street = reader.ReadString();
            Zip = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(City);
            writer.WriteSafeString(Country);
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Latitude);
            writer.WriteSafeString(Longitude);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(State);
            writer.WriteSafeString(Street);
            writer.WriteSafeString(Zip);
        }

        #endregion

        /// <summary>
        /// Skips any empty part. Street "1 Main", City "Springfield" and State "IL" give "1 Main
        /// Springfield, IL", while City alone gives "Springfield, " with its trailing separator.
        /// Country, Zip and the coordinates are not shown.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Street))
            {
                sb.AppendFormat("{0} ", Street);
            }
            if (!string.IsNullOrEmpty(City))
            {
                sb.AppendFormat("{0}, ", City);
            }
            if (!string.IsNullOrEmpty(State))
            {
                sb.AppendFormat("{0}", State);
            }
            return sb.ToString();
        }
    }
}
