/*
 * Represents a non-user conversation participant, such as an event, group or page, with fallbacks
 * for missing display data. Name and ThumbnailUri return type-based defaults when nothing was
 * assigned. The binary Write stores only the assigned backing values, so the defaults are
 * recomputed after Read rather than persisted. ShortName simply mirrors Name.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    public class ParticipantObject : IParticipant, IBinarySerializable
    {
        private string name;

        [JsonProperty(PropertyName = "object_address_type")]
        public ObjectAddressType AddressType { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The display name of this object if one is available. If the name hasn't been set and this is an Event, Group or Page
        /// object, this returns the matching generic unknown object string. Otherwise, this returns the name as it was set.
        /// </summary>
        public string Name
        {
            get 
            {
                // An empty name triggers the fallback as well as a null one. For any other address
                // type, the empty or null value is returned unchanged.
                if (string.IsNullOrEmpty(name))
                {
                    switch (AddressType)
                    {
                        case ObjectAddressType.Event:
                            return StringLibrary.UnknownEventEventName;
                        case ObjectAddressType.Group:
                            return StringLibrary.UnknownGroupGroupName;
                        case ObjectAddressType.Page:
                            return StringLibrary.UnknownPagePageName;
                    }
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
                return Name;
            }
        }

        private Uri thumbnailUri;

        /// <summary>
        /// Returns any thumbnail that has been assigned, otherwise a Uri that depends on the object's type.
        /// </summary>
        public Uri ThumbnailUri
        {
            get
            {
                // Events and groups get bundled relative icons. Pages and every other type get the
                // square graph image for Id.
                if (thumbnailUri == null)
                {
                    switch (AddressType)
                    {
                        case ObjectAddressType.Event:
                            return new Uri("/Assets/Icons/event_small.jpg", UriKind.Relative);
                        case ObjectAddressType.Group:
                            return new Uri("/Assets/Icons/groups75x75.png", UriKind.Relative);
                        case ObjectAddressType.Page:
                            return Converters.GetGraphImageUri(Id, "square");
                        default:
                            return Converters.GetGraphImageUri(Id, "square");
                    }
                }
                return thumbnailUri;
            }
            set { thumbnailUri = value; }
        }
        
        public string Type { get; set; }

        #region IBinarySerializable Members
        void IBinarySerializable.Read(BinaryReader reader)
        {
            Id = reader.ReadString();
            // The type is stored by its enum name and parsed back ignoring case. A stored name
            // that matches no ObjectAddressType makes Enum.Parse throw.
            AddressType = (ObjectAddressType)Enum.Parse(typeof (ObjectAddressType), reader.ReadString(), true);
            // Assigning through Name and ThumbnailUri puts the stored raw values straight into the
            // backing fields.
            Name = reader.ReadString();
            ThumbnailUri = reader.ReadUri();
            Type = reader.ReadString();
        }

        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Id);
            writer.WriteSafeString(AddressType.ToString());
            // The backing fields are written rather than Name and ThumbnailUri, so no fallback
            // text or default Uri is saved as if it had been assigned.
            writer.WriteSafeString(name);
            writer.Write(thumbnailUri);
            writer.WriteSafeString(Type);
        }
        #endregion
    }
}
