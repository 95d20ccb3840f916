/*
 * Photo album model filled either from Graph-style JSON (id, created_time, photo_count) or from
 * FQL-style JSON (object_id, created, size), where the Fql* properties forward into the same
 * backing properties. Derived read-only properties turn the raw fields into display text, privacy
 * icons and thumbnail choices for the UI. Write and Read serialize a fixed set of fields in a
 * fixed order for the local cache. The derived properties and Owner are not stored.
 */
using System;
using System.Device.Location;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json;
using Facebook.Utils;
using Facebook.Localization;

namespace Facebook.Models
{
    [JsonObject]
    public class Album : IBinarySerializable
    {
        /// <summary>
        /// Backing field for AlbumThumbnailUriLarge; its getter returns this value only while the
        /// album has photos.
        /// </summary>
        private Uri albumThumbnailUriLarge;
        private bool isAlbumEmpty;

        [JsonProperty(PropertyName = "id")]
        public string AlbumId { get; set; }

        /// <summary>
        /// Alias for AlbumId, so the FQL key object_id fills the same value as the Graph key id.
        /// </summary>
        [JsonProperty(PropertyName = "object_id")]
        public string FqlObjectId
        {
            get
            {
                return AlbumId;
            }
            set
            {
                AlbumId = value;
            }
        }

        [JsonProperty(PropertyName = "from")]
        public IdNamePair From { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string FqlOwner { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "created_time")]
        public string CreatedTime { get; set; }

        [JsonProperty(PropertyName = "updated_time")]
        public string ModifiedTime { get; set; }

        /// <summary>
        /// FQL sends its own time format; the setter converts it with DateHelper and stores a
        /// round-trip ("O") string, so CreatedTime has one format whichever source filled it.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public string FqlCreatedTime
        {
            get
            {
                return CreatedTime;
            }
            set
            {
                CreatedTime = DateHelper.ConvertToDate(value).ToString("O");
            }
        }

        /// <summary>
        /// Same conversion as FqlCreatedTime, feeding ModifiedTime.
        /// </summary>
        [JsonProperty(PropertyName = "modified")]
        public string FqlModifiedTime
        {
            get
            {
                return ModifiedTime;
            }
            set
            {
                ModifiedTime = DateHelper.ConvertToDate(value).ToString("O");
            }
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "link")]
        public string Link { get; set; }

        [JsonProperty(PropertyName = "photo_count")]
        public int Count { get; set; }

        /// <summary>
        /// The FQL key size fills the same Count as photo_count.
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public int FqlCount
        {
            get
            {
                return Count;
            }
            set
            {
                Count = value;
            }
        }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "comments")]
        public Comments Comments { get; set; }

        [JsonProperty(PropertyName = "aid")]
        public string FqlAid { get; set; }

        [JsonProperty(PropertyName = "cover_pid")]
        public string CoverId { get; set; }

        public Uri AlbumThumbnailUriSmall { get; set; }

        public Uri AlbumThumbnailUri { get; set; }

        [JsonProperty(PropertyName = "can_upload")]
        public bool CanUpload { get; set; }

        [JsonProperty(PropertyName = "visible")]
        public string VisibleTo { get; set; }

        /// <summary>
        /// The singular label is used only when Count is exactly 1; for example, 0 gives "0" plus
        /// the plural label and 1 gives "1" plus the singular.
        /// </summary>
        public string PhotosCountText
        {
            get
            {
                return string.Format(
                    "{0} {1}",
                    Count,
                    Count != 1 ? StringLibrary.LabelPhotos : StringLibrary.LabelPhoto);
            }
        }

        /// <summary>
        /// Mobile-upload albums get the settings icon whatever VisibleTo holds; otherwise the
        /// privacy string picks one of four icons, with several friend scopes sharing one.
        /// </summary>
        public Uri PrivacyIcon
        {
			get
			{
				if (Type == "mobile")
				{
					return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacySettingsSmall.png", UriKind.Relative);
				}

				switch (VisibleTo)
                {
                    case "everyone":
                        return
                            new Uri(
                                        "/Facebook;component/Assets/Icons/Privacy/PrivacyEveryoneSmall.png",
                                        UriKind.Relative);
                    case "friends_of_friends":
                    case "all_friends":
                    case "friends":
                        return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacyFriendsSmall.png", UriKind.Relative);
                    case "networks_friends":
                    case "custom":
                        return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacySettingsSmall.png", UriKind.Relative);
                    case "self":
                        return new Uri("/Facebook;component/Assets/Icons/Privacy/PrivacyOnlyMeSmall.png", UriKind.Relative);
                    // An unknown or null VisibleTo gives an empty relative Uri rather than null.
                    default:
                        return new Uri(string.Empty, UriKind.Relative);
                }
            }
        }

        /// <summary>
        /// With Count at 0 or below, the stored thumbnail is ignored and a placeholder image is
        /// returned. The setter still stores the value, so it reappears once Count is positive.
        /// </summary>
        public Uri AlbumThumbnailUriLarge
        {
            get
            {
                return Count > 0
                           ? albumThumbnailUriLarge
                           : new Uri("/Assets/Image Placeholders/PhotoPlaceholder.png", UriKind.Relative);
            }
            set
            {
                albumThumbnailUriLarge = value;
            }
        }

        /// <summary>
        /// Provides larger thumbnails for devices with >256mb ram to consume
        /// </summary>
        public Uri AlbumListUri
        {
            get
            {
                // Through AlbumThumbnailUriLarge, empty albums get the placeholder only on devices
                // that are not 256 MB devices.
                return !SystemHelper.Is256MbDevice ? AlbumThumbnailUriLarge : AlbumThumbnailUri;
            }
        }

        public bool IsAlbumEmpty
        {
            get
            {
                if (Count == 0)
                {
                    isAlbumEmpty = true;
                }
                else
                {
                    isAlbumEmpty = false;
                }

                return isAlbumEmpty;
            }
            set
            {
                isAlbumEmpty = value;
            }
        }

        /// <summary>
        /// Combines the photo-count label with the raw ModifiedTime string, not the relative form.
        /// </summary>
        public string CountModifiedTime
        {
            get
            {
                return string.Format(
                    "{0} - {1}", CountLabel, ModifiedTime);
            }
        }

        public string CountLabel
        {
            get
            {
                return Count.PhotoCountLabel();
            }
        }

        public string RelativeModifiedTime
        {
            get
            {
                return ModifiedTime.RelativeDateTime();
            }
        }

        public IdNamePair Owner { get; set; }

        public string OwnerLabel
        {
            get
            {
                // No owner, or an owner with no name, yields an empty string, so bindings show
                // nothing instead of a bare "by" label.
                if (Owner == null)
                {
                    return string.Empty;
                }

                return !string.IsNullOrEmpty(Owner.Name) ? string.Format("{0} {1}", StringLibrary.LabelBy, Owner.Name) : string.Empty;
            }
        }

        public string NameFormatted
        {
            get
            {
                return !string.IsNullOrEmpty(Name) ? Name.ToUpper() : string.Empty;
            }
        }

        public string CreatedTimeFormatted
        {
            get
            {
                // Parses CreatedTime through DateHelper and formats it as day, abbreviated month,
                // year and 24-hour time.
                return DateHelper.ConvertToDateTime(CreatedTime).ToString("dd MMM yyyy HH:mm");
            }
        }

        /// <summary>
        /// The field order here is the cache format, and Read mirrors it one to one; Comments and
        /// From are nested objects written through extension overloads.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(AlbumId);
            writer.Write(Comments);
            writer.Write(Count);
            writer.WriteSafeString(CreatedTime);
            writer.WriteSafeString(Description);
            writer.WriteSafeString(FqlAid);
            writer.WriteSafeString(FqlOwner);
            writer.Write(From);
            writer.WriteSafeString(Link);
            writer.WriteSafeString(Location);
            writer.WriteSafeString(ModifiedTime);
            writer.WriteSafeString(Name);
            writer.WriteSafeString(Type);
            writer.Write(AlbumThumbnailUriSmall);
            writer.Write(AlbumThumbnailUri);
            // Goes through the getter, so an empty album stores the placeholder Uri rather than
            // the assigned thumbnail.
            writer.Write(AlbumThumbnailUriLarge);
            writer.Write(CanUpload);
            writer.WriteSafeString(VisibleTo);
        }

        /// <summary>
        /// Restores the cached fields in Write's order; the FQL aliases need no separate handling
        /// because they share storage with the Graph properties.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            AlbumId = reader.ReadString();
            Comments = reader.ReadGeneric<Comments>();
            Count = reader.ReadInt32();
            CreatedTime = reader.ReadString();
            Description = reader.ReadString();
            FqlAid = reader.ReadString();
            FqlOwner = reader.ReadString();
            From = reader.ReadGeneric<IdNamePair>();
            Link = reader.ReadString();
            Location = reader.ReadString();
            ModifiedTime = reader.ReadString();
            Name = reader.ReadString();
            Type = reader.ReadString();
            AlbumThumbnailUriSmall = reader.ReadUri();
            AlbumThumbnailUri = reader.ReadUri();
            AlbumThumbnailUriLarge = reader.ReadUri();
            CanUpload = reader.ReadBoolean();
            VisibleTo = reader.ReadString();
        }
    }
}
