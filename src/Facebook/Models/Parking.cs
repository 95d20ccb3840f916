/*
 * Three parking flags read from JSON and stored in binary as one byte each through BinaryWriter's
 * bool overload.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Parking : IBinarySerializable
    {
        [JsonProperty(PropertyName = "lot")]
        public bool Lot { get; set; }

        [JsonProperty(PropertyName = "street")]
        public bool Street { get; set; }

        [JsonProperty(PropertyName = "valet")]
        public bool Valet { get; set; }

        /// <summary>
        /// Stream order is Street, Lot, Valet, not declaration order, and Write must keep the same
        /// sequence.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Street = reader.ReadBoolean();
            Lot = reader.ReadBoolean();
            Valet = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Street);
            writer.Write(Lot);
            writer.Write(Valet);
        }
    }
}
