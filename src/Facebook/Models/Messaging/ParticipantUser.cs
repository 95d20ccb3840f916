/*
 * Represents a user taking part in a message thread, built either from JSON or by copying a User.
 * Name and ThumbnailUri fill gaps when read: an Id of "0" falls back to the email and a generic
 * message icon, and a user without a name gets a placeholder portrait. Binary Read and Write
 * bypass those fallbacks by moving the backing fields directly, in one shared fixed order.
 */
using System;
using System.IO;
using System.Resources;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    public class ParticipantUser : IParticipant, IBinarySerializable
    {
        private string name;
        [JsonProperty(PropertyName = "user_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get
            {
                // Only a null name triggers the fallback; an empty string is returned as is. With
                // a null name, Id "0" yields Email and any other Id yields null.
                if (name == null)
                {
                    if (this.Id == "0")
                    {
                        return this.Email;
                    }                     
                    return null;                                        
                }
                return name;             
            }
            set
            {
                name = value;
            }
        }

        public string ShortName
        {
            get
            { 
                // Unlike Name, this has no fallback and returns null when FirstName is unset.
                return FirstName;
            }
        }

        private Uri thumbnailUri;

        /// <summary>
        /// returns any thumbnail that may have been assigned, 
        /// otherwise, returns the Uri of the user's profile picture if they are a normal facebook user
        /// </summary>
        public Uri ThumbnailUri
        {
            get
            {   
                // The checks run in order. An assigned Uri wins, then Id "0" gets the generic
                // icon, then an empty backing name gets the placeholder portrait. Otherwise the
                // square graph image for Id is used.
                if (thumbnailUri == null)
                {
                    if (Id == "0")
                    {
                        return new Uri("/Assets/Icons/Messaging/MessageGeneric.png", UriKind.Relative);
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        return new Uri("/images/portrait_small.jpg", UriKind.Relative);
                    }
                    return Converters.GetGraphImageUri(Id, "square");
                }
                return thumbnailUri;
            }
            set
            {
                thumbnailUri = value;
            }
        }

        public string Type { get; set; }

        public ParticipantUser()
        {

        }

        /// <summary>
        /// The person's thumbnail is copied into the backing field, so the computed defaults apply
        /// only when that thumbnail is null.
        /// </summary>
        public ParticipantUser(User person)
        {
            Email = person.Email;
            FirstName = person.FirstName;
            Id = person.UserId;
            Name = person.Name;
            ThumbnailUri = person.UserThumbnailUri;
        }
        #region IParticipant Members
        public Uri UserThumbnailUri
        {
            get { return ThumbnailUri; }
        }

        #endregion

        #region IBinarySerializable Members

        void IBinarySerializable.Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            Email = reader.ReadString();
            name = reader.ReadString();
            thumbnailUri = reader.ReadUri();
            Type = reader.ReadString();
            FirstName = reader.ReadString();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(Email);
            writer.WriteSafeString(name);
            writer.Write(thumbnailUri);
            writer.WriteSafeString(Type);
            writer.WriteSafeString(FirstName);
        }
        #endregion
    }
}
