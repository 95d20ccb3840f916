/*
 * Wraps the JSON data object of a picture and stores it in binary through the nested PictureData's
 * own record.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    public class Picture : IBinarySerializable
    {
        [JsonProperty(PropertyName = "data")]
        public PictureData PictureData { get; set; }

        public void Read(BinaryReader reader)
        {
            PictureData = reader.ReadGeneric<PictureData>();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(PictureData);
        }
    }
}
