/*
 * Stores a favourite's id and ordering as strings and saves them to a binary stream and reads them
 * back.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Favourite : IBinarySerializable
    {
        [JsonProperty(PropertyName = "favorite_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "ordering")]
        public string Order { get; set; }

        /// <summary>
        /// The two strings are read in the order Write stores them: Id, then Order.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.Id = reader.ReadString();
            this.Order = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.Id);
            writer.WriteSafeString(this.Order);
        }
    }
}
