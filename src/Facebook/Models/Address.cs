/*
 * Holds a street and city parsed from the JSON keys street and city, and saves or restores them
 * through a binary writer and reader as two strings in a fixed order.
 */
using Newtonsoft.Json;
using Facebook.Extensions;

namespace Facebook.Models
{
    [JsonObject]
    public class Address : IBinarySerializable
    {
        [JsonProperty(PropertyName = "street")]
        public string Street { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }

        #region IBinarySerializable Members

        public void Write(System.IO.BinaryWriter writer)
        {
            writer.WriteSafeString(Street);
            writer.WriteSafeString(City);
        }

        public void Read(System.IO.BinaryReader reader)
        {
            // Order must match Write: Street first, then City.
            Street = reader.ReadString();
            City = reader.ReadString();
        }

        #endregion
    }
}
