/*
 * Holds the preview image address of a flash media item, read from the JSON "preview_img" field
 * and cached as one string, which Read takes back in the order Write stores it.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// The flash part of an swf media item.
    /// </summary>
    [JsonObject]
    public class PostMediaSwf : IBinarySerializable
    {
        [JsonProperty(PropertyName = "preview_img")]
        public string PreviewImage { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(PreviewImage);
        }

        public void Read(BinaryReader reader)
        {
            PreviewImage = reader.ReadString();
        }
    }
}
