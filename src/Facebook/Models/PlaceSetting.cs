/*
 * Holds one project/setting/value triple for a place, read from JSON. It round-trips through the
 * binary cache as three strings in a fixed order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class PlaceSetting : IBinarySerializable
    {
        [JsonProperty(PropertyName = "project")]
        public string Project { get; set; }

        [JsonProperty(PropertyName = "setting")]
        public string Setting { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        public void Read(BinaryReader reader)
        {
            // The order must match Write, because the stream holds the three strings with no field
            // names.
            Project = reader.ReadString();
            Setting = reader.ReadString();
            Value = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Project);
            writer.WriteSafeString(Setting);
            writer.WriteSafeString(Value);
        }
    }
}
