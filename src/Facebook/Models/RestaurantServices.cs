/*
 * Nine yes/no service flags mapped from JSON keys and serialized as nine consecutive booleans, one
 * byte each through BinaryWriter's bool overload. The binary order, Reserve through Outdoor, is
 * fixed by Write and Read together and differs from the alphabetical declaration order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class RestaurantServices: IBinarySerializable
    {
        [JsonProperty(PropertyName = "catering")]
        public bool Catering { get; set; }

        [JsonProperty(PropertyName = "delivery")]
        public bool Delivery { get; set; }

        [JsonProperty(PropertyName = "groups")]
        public bool Groups { get; set; }

        [JsonProperty(PropertyName = "kids")]
        public bool Kids { get; set; }

        [JsonProperty(PropertyName = "outdoor")]
        public bool Outdoor { get; set; }

        [JsonProperty(PropertyName = "reserve")]
        public bool Reserve { get; set; }

        [JsonProperty(PropertyName = "takeout")]
        public bool Takeout { get; set; }

        [JsonProperty(PropertyName = "waiter")]
        public bool Waiter { get; set; }

        [JsonProperty(PropertyName = "walkins")]
        public bool Walkins { get; set; }

        /// <summary>
        /// Each ReadBoolean consumes one byte in the order Write emitted it; a stream holding fewer
        /// than nine bytes ends in an EndOfStreamException from the reader.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Reserve = reader.ReadBoolean();
            Walkins = reader.ReadBoolean();
            Groups = reader.ReadBoolean();
            Kids = reader.ReadBoolean();
            Takeout = reader.ReadBoolean();
            Delivery = reader.ReadBoolean();
            Catering = reader.ReadBoolean();
            Waiter = reader.ReadBoolean();
            Outdoor = reader.ReadBoolean();
        }

        /// <summary>
        /// Adding a flag at the end of both methods keeps earlier flags at their byte positions,
        /// while inserting one in the middle shifts every later flag.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Reserve);
            writer.Write(Walkins);
            writer.Write(Groups);
            writer.Write(Kids);
            writer.Write(Takeout);
            writer.Write(Delivery);
            writer.Write(Catering);
            writer.Write(Waiter);
            writer.Write(Outdoor);
        }
    }
}
