/*
 * Pairs an id with a name for JSON and saves both strings to a binary stream in that order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class IdNamePair : IBinarySerializable
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Reads Id before Name, the same order Write stores them.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.Id = reader.ReadString();
            this.Name = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.Id);
            writer.WriteSafeString(this.Name);
        }
    }
}
