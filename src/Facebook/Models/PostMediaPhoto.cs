using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// The photo part of a photo media item: its Graph object id and its FQL photo id.
    /// </summary>
    [JsonObject]
    public class PostMediaPhoto : IBinarySerializable
    {
        [JsonProperty(PropertyName = "fbid")]
        public string GraphPhotoId { get; set; }

        [JsonProperty(PropertyName = "pid")]
        public string FqlPhotoId { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(GraphPhotoId);
            writer.WriteSafeString(FqlPhotoId);
        }

        public void Read(BinaryReader reader)
        {
            GraphPhotoId = reader.ReadString();
            FqlPhotoId = reader.ReadString();
        }
    }
}
