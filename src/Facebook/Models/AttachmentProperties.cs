/*
 * Name, text and link of an attachment, read from JSON and cached as three strings in a fixed
 * order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class AttachmentProperties : IBinarySerializable
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "href")]
        public string Href { get; set; }

        /// <summary>
        /// Read expects exactly this order: Name, Text, Href, with no length prefix or version.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Name);
            writer.WriteSafeString(Text);
            writer.WriteSafeString(Href);
        }

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            Text = reader.ReadString();
            Href = reader.ReadString();
        }
    }
}
