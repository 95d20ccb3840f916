/*
 * Stores one friendship as a pair of user ids and saves that pair in binary form.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Friend : IBinarySerializable
    {
        [JsonProperty(PropertyName = "uid1")]
        public string UserId1 { get; set; }

        [JsonProperty(PropertyName = "uid2")]
        public string UserId2 { get; set; }

        /// <summary>
        /// Explicit interface implementation, so Read and Write can only be called through
        /// IBinarySerializable.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.UserId1 = reader.ReadString();
            this.UserId2 = reader.ReadString();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.UserId1);
            writer.WriteSafeString(this.UserId2);
        }
    }
}
