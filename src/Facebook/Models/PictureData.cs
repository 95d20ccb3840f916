/*
 * Holds a picture's url and is_silhouette values, both kept as text. They are written and read as
 * two strings in the same order.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    public class PictureData : IBinarySerializable
    {
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "is_silhouette")]
        public string IsSilhouette { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Url);
            writer.WriteSafeString(IsSilhouette);
        }

        public void Read(BinaryReader reader)
        {
            Url = reader.ReadString();
            IsSilhouette = reader.ReadString();
        }
    }
}
