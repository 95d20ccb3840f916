using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class CommentInfo : IBinarySerializable
    {
        /// <summary>
        /// Shows whether current user can comment on this post.
        /// </summary>
        [JsonProperty(PropertyName = "can_comment")]
        public bool CanComment { get; set; }

        /// <summary>
        /// Total Comments on the post.
        /// </summary>
        [JsonProperty(PropertyName = "comment_count")]
        public int CommentCount { get; set; }

        #region IBinarySerializable Members

        void IBinarySerializable.Read(BinaryReader reader)
        {
            CanComment = reader.ReadBoolean();
            CommentCount = reader.ReadInt32();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.Write(CanComment);
            writer.Write(CommentCount);
        }

        #endregion
    }
}
