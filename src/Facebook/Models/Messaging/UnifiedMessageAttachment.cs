/*
 * Models a message attachment as both a JSON object and a binary record. Write stores the four
 * strings and then the nested ImageData through the writer extension. Read takes them back in the
 * same order, with ReadGeneric for the image part. IsImage classifies the attachment from MimeType
 * alone.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    [JsonObject]
    public class UnifiedMessageAttachment : IBinarySerializable
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "mime_type")]
        public string MimeType { get; set; }

        [JsonProperty(PropertyName = "filename")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "image_data")]
        public ImageData ImageData { get; set; }

        public bool IsImage
        {
            // A case-insensitive prefix test, so "IMAGE/PNG" counts as an image, "application/pdf"
            // does not, and a null or blank MIME type is never an image.
            get { return !string.IsNullOrWhiteSpace(MimeType) && MimeType.StartsWith("image/", System.StringComparison.OrdinalIgnoreCase); }
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Type);
            writer.WriteSafeString(MimeType);
            writer.WriteSafeString(FileName);
            writer.Write(ImageData);
        }

        public void Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            Type = reader.ReadString();
            MimeType = reader.ReadString();
            FileName = reader.ReadString();
            ImageData = reader.ReadGeneric<ImageData>();
        }
    }
}
