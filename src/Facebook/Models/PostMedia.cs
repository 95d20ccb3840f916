/*
 * Models one media item of an attachment, with optional photo, video and flash parts next to its
 * type and links, stored in binary form for the cache. The nested parts are written as their own
 * serializable objects.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// One media item of a post attachment; Type is "photo", "video", "swf", "link" or another kind.
    /// </summary>
    [JsonObject]
    public class PostMedia : IBinarySerializable
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "src")]
        public string Src { get; set; }

        [JsonProperty(PropertyName = "href")]
        public string HRef { get; set; }

        [JsonProperty(PropertyName = "photo")]
        public PostMediaPhoto Photo { get; set; }

        [JsonProperty(PropertyName = "video")]
        public Video Video { get; set; }

        [JsonProperty(PropertyName = "swf")]
        public PostMediaSwf Swf { get; set; }

        /// <summary>
        /// Read consumes the three strings and three nested objects in this order, so moving one
        /// shifts every field that follows.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Type);
            writer.WriteSafeString(Src);
            writer.WriteSafeString(HRef);
            writer.Write(Photo);
            writer.Write(Video);
            writer.Write(Swf);
        }

        public void Read(BinaryReader reader)
        {
            Type = reader.ReadString();
            Src = reader.ReadString();
            HRef = reader.ReadString();
            Photo = reader.ReadGeneric<PostMediaPhoto>();
            Video = reader.ReadGeneric<Video>();
            Swf = reader.ReadGeneric<PostMediaSwf>();
        }
    }
}
