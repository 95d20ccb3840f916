/*
 * Describes one rendition of a photo, with its URL, size label and dimensions, as read from JSON.
 * It round-trips through the binary cache in a fixed order: id, source, width, height, size.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class PhotoSource : IBinarySerializable
    {
        [JsonProperty(PropertyName = "height")]
        public double Height { get; set; }

        [JsonProperty(PropertyName = "photo_id")]
        public string PhotoId { get; set; }

        [JsonProperty(PropertyName = "size")]
        public string Size { get; set; }

        [JsonProperty(PropertyName = "src")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "width")]
        public double Width { get; set; }

        public void Read(BinaryReader reader)
        {
            PhotoId = reader.ReadString();
            Source = reader.ReadString();
            // Width and Height are doubles, so each takes eight bytes in the stream, matching
            // Write.
            Width = reader.ReadDouble();
            Height = reader.ReadDouble();
            Size = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            // WriteSafeString is used for the strings so that Read's ReadString calls line up with
            // Write.
            writer.WriteSafeString(PhotoId);
            writer.WriteSafeString(Source);
            writer.Write(Width);
            writer.Write(Height);
            writer.WriteSafeString(Size);
        }
    }
}
