/*
 * Describes a category item whose JSON "flid" and "id" keys both fill the same Id value, and saves
 * its fields in binary form.
 */
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models
{
    ///<summary>
    /// Defines a Category Item
    /// </summary>
    [JsonObject]
    public class Item : IBinarySerializable
    {
        [JsonProperty(PropertyName="category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName="flid")]
        public string Flid
        {
            get { return this.Id; }
            set { this.Id = value; }
        }

        [JsonProperty(PropertyName="id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName="name")]
        public string Name { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Flid and Id are both read, and because they share storage, the value read second is the
        /// one that stays.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.Category = reader.ReadString();
            this.Flid = reader.ReadString();
            this.Id = reader.ReadString();
            this.Name = reader.ReadString();
            this.Type = reader.ReadString();
        }

        /// <summary>
        /// Id is written twice, once through Flid and once directly, so the stream holds five
        /// strings and Read must take all five.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.Category);
            writer.WriteSafeString(this.Flid);
            writer.WriteSafeString(this.Id);
            writer.WriteSafeString(this.Name);
            writer.WriteSafeString(this.Type);
        }
    }
}
