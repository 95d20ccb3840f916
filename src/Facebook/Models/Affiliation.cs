/*
 * Network affiliation record bound from JSON by Newtonsoft property names and cached in binary
 * form through Write and Read.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Affiliation :  IBinarySerializable
    {
        [JsonProperty(PropertyName = "nid")]
        public string NetworkId{ get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Mapped to the key "Status" with a capital S, unlike the lowercase keys of the other
        /// fields.
        /// </summary>
        [JsonProperty(PropertyName = "Status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "year")]
        public string Year { get; set; }

        /// <summary>
        /// The binary order is Name, NetworkId, Status, Type, Year, which differs from the
        /// declaration order; Read must consume the strings in this same order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Name);
            writer.WriteSafeString(NetworkId);
            writer.WriteSafeString(Status);
        	writer.WriteSafeString(Type);
            writer.WriteSafeString(Year);
        }

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            NetworkId = reader.ReadString();
            Status = reader.ReadString();
        	Type = reader.ReadString();
            Year = reader.ReadString();
        }

    }
}
