/*
 * Describes a friend list and picks an icon path for it from its type string, saving its four
 * string fields in binary form.
 */
using System.IO;
using Facebook.Extensions;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class FriendList : IBinarySerializable
    {
        /// <summary>
        /// Known list types map to an icon named after the type, so "family" gives
        /// "/Assets/Icons/FriendList/family.png".
        /// </summary>
        public string DisplayPic
        {
            get
            {
                switch (this.Type)
                {
                    case "current_city":
                    case "close_friends":
                    case "acquaintances":
                    case "restricted":
                    case "family":
                    case "user_created":
                    case "education":
                    case "work":
                        return string.Format("/Assets/Icons/FriendList/{0}.png", this.Type);
                    // Any other type, including null, gets the default icon; a switch on a null
                    // string does not throw.
                    default:
                        return "/Assets/Icons/FriendList/default.png";
                }
            }
        }

        [JsonProperty(PropertyName = "flid")]
        public string FriendListId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Reads the fields in the order Write stores them: id, name, owner, type.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.FriendListId = reader.ReadString();
            this.Name = reader.ReadString();
            this.Owner = reader.ReadString();
            this.Type = reader.ReadString();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.FriendListId);
            writer.WriteSafeString(this.Name);
            writer.WriteSafeString(this.Owner);
            writer.WriteSafeString(this.Type);
        }
    }
}
