/*
 * Maps the JSON "can_share" flag and caches it as a single boolean.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class ShareInfo : IBinarySerializable
    {
        [JsonProperty(PropertyName = "can_share")]
        public bool CanShare { get; set; }

        public void Read(BinaryReader reader)
        {
            // Reads back the one boolean that Write stores, so the two must stay in step.
            CanShare = reader.ReadBoolean();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CanShare);
        }
    }
}
