/*
 * Holds like counts and flags for an object and saves them as two booleans and an int.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class LikeInfo : IBinarySerializable
    {
        [JsonProperty(PropertyName = "can_like")]
        public bool CanLike { get; set; }

        [JsonProperty(PropertyName = "like_count")]
        public int LikeCount { get; set; }

        [JsonProperty(PropertyName = "user_likes")]
        public bool UserLikes { get; set; }

        /// <summary>
        /// The order is CanLike, LikeCount, UserLikes; changing it here or in Write alone would
        /// swap the two booleans when read back.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.CanLike = reader.ReadBoolean();
            this.LikeCount = reader.ReadInt32();
            this.UserLikes = reader.ReadBoolean();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.Write(this.CanLike);
            writer.Write(this.LikeCount);
            writer.Write(this.UserLikes);
        }
    }
}
