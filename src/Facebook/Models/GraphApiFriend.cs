/*
 * Holds a friend's id, name and optional picture from JSON. It derives a lowercase first-letter
 * key and a thumbnail URL from them. The id, name and picture are saved and restored in a fixed
 * binary order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    public class GraphApiFriend : IBinarySerializable
    {
        /// <summary>
        /// Unique Id of the user.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Full name of the user.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Profile picture Uri of the user, if a request is sent for that.
        /// </summary>
        [JsonProperty(PropertyName = "picture")]
        public Picture Picture { get; set; }

        public string NameKey
        {
            get { 
                // Lower-cases the first character of Name, e.g. Anna gives a, and returns an empty
                // string when Name is null or empty.
                return (!String.IsNullOrEmpty(Name) ? Char.ToLower(Name.First()).ToString(CultureInfo.InvariantCulture) : String.Empty); 
            }
        }

        public string UserThumbnailUri
        {
            // Returns an empty string instead of null when Picture or its PictureData is missing.
            get { return Picture != null && Picture.PictureData != null ? Picture.PictureData.Url : String.Empty; }
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Name);
            writer.Write(Picture);
        }

        /// <summary>
        /// Must consume Id, Name and Picture in the same order Write produces them.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            Name = reader.ReadString();
            Picture = reader.ReadGeneric<Picture>();
        }

        #endregion
    }
}
