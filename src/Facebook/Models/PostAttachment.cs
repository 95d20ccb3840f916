/*
 * Models a post attachment with its text, media items, properties and check-in, loaded from JSON
 * or the binary cache. PropertyName and PropertyText expose only the first property and are
 * recomputed on each read, so they are not stored. Media and Properties are written as lists of
 * their own serializable types.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// The attachment of a stream post, also used for the items shared in a message.
    /// </summary>
    [JsonObject]
    public class PostAttachment : IBinarySerializable
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "href")]
        public string HRef { get; set; }

        [JsonProperty(PropertyName = "caption")]
        public string Caption { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "fb_object_type")]
        public string ObjectType { get; set; }

        [JsonProperty(PropertyName = "media")]
        public List<PostMedia> Media { get; set; }

        [JsonProperty(PropertyName = "properties")]
        public List<AttachmentProperties> Properties { get; set; }

        [JsonProperty(PropertyName = "fb_checkin")]
        public Checkin Checkin { get; set; }

        /// <summary>
        /// Name of the first attachment property, or null when there is none.
        /// </summary>
        public string PropertyName
        {
            get
            {
                // A null list, an empty list and a null first element all give null, and later
                // properties are ignored.
                var property = Properties == null ? null : Properties.FirstOrDefault();
                return property == null ? null : property.Name;
            }
        }

        /// <summary>
        /// Text of the first attachment property, or null when there is none.
        /// </summary>
        public string PropertyText
        {
            get
            {
                // Same lookup as PropertyName, returning the text instead of the name.
                var property = Properties == null ? null : Properties.FirstOrDefault();
                return property == null ? null : property.Text;
            }
        }

        /// <summary>
        /// Read expects exactly this order: five strings, then the media list, the property list
        /// and the check-in object.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Name);
            writer.WriteSafeString(HRef);
            writer.WriteSafeString(Caption);
            writer.WriteSafeString(Description);
            writer.WriteSafeString(ObjectType);
            writer.WriteList(Media);
            writer.WriteList(Properties);
            writer.Write(Checkin);
        }

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            HRef = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();
            ObjectType = reader.ReadString();
            Media = reader.ReadList<PostMedia>();
            Properties = reader.ReadList<AttachmentProperties>();
            Checkin = reader.ReadGeneric<Checkin>();
        }
    }
}
