/*
 * Describes an image's size and addresses, both as the JSON fields width, height, url and
 * preview_url and in binary form. Write stores the two doubles and then the two strings, and Read
 * must consume them in that same order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    [JsonObject]
    public class ImageData : IBinarySerializable
    {
        [JsonProperty(PropertyName = "width")]
        public double Width { get; set; }

        [JsonProperty(PropertyName = "height")]
        public double Height { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "preview_url")]
        public string PreviewUrl { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Width);
            writer.Write(Height);
            writer.WriteSafeString(Url);
            writer.WriteSafeString(PreviewUrl);
        }

        public void Read(BinaryReader reader)
        {
            Width = reader.ReadDouble();
            Height = reader.ReadDouble();
            Url = reader.ReadString();
            PreviewUrl = reader.ReadString();
        }
    }
}
