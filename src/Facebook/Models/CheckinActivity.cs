/*
 * Pairs a check-in id with the actor who made it, as bound from JSON and cached in binary.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class CheckinActivity : IBinarySerializable
    {
        [JsonProperty(PropertyName = "checkin_id")]
        public string CheckinId { get; set; }

        [JsonProperty(PropertyName = "actor_uid")]
        public string ActorId { get; set; }

        public void Write(BinaryWriter writer)
        {
            // Null ids are written as empty strings, so after a round trip they come back empty
            // rather than null.
            writer.Write(ActorId ?? string.Empty);
            writer.Write(CheckinId ?? string.Empty);
        }

        public void Read(BinaryReader reader)
        {
            ActorId = reader.ReadString();
            CheckinId = reader.ReadString();
        }
    }
}
