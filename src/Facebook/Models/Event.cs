/*
 * Holds one event as it arrives from JSON, keeps its times as the raw strings it received, and
 * turns them into DateTime values and display text on demand through DateHelper and StringLibrary.
 * The cover picture setter copies the picture's address and offsets into flat properties. Those
 * flat values, not the Cover object, go into the binary form. Read and Write go through the same
 * fields in the same order, so a stream made by Write can only be read back by Read if both keep
 * that order.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Event : IBinarySerializable
    {
        /// <summary>
        /// Backing field for CoverPicture; the setter also copies values from it into
        /// CoverPictureUri, OffsetX and OffsetY.
        /// </summary>
        private Cover coverPicture;

        /// <summary>
        /// TotalInvited has no JSON key and is not written by Write, so it is lost across a
        /// Write/Read round trip; CanRespond is persisted in the binary form.
        /// </summary>
        public int TotalInvited { get; set; }
        public bool CanRespond { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        public DateTime EndTime
        {
            // An empty or null EpochEndTime means no end time and yields DateTime.MinValue, so
            // callers test for MinValue rather than null.
            get { return string.IsNullOrEmpty(EpochEndTime) ? DateTime.MinValue : DateHelper.ConvertToDateTime(EpochEndTime); }
            // MinValue is stored as an empty string, so the getter turns it back into MinValue and
            // the round trip holds.
            set { EpochEndTime = value == DateTime.MinValue ? string.Empty : DateHelper.GetDateTimeString(value); }
        }
        public string EndTimeFormatted
        {
            // Returns null when there is no end time; unlike StartTimeFormatted, it always uses
            // the format that includes the time of day.
            get { return EndTime == DateTime.MinValue ? null : EndTime.ToString(StringLibrary.LabelTextEventDateFormat); }
        }

        /// <summary>
        /// The epoch strings are the stored form of the times; EndTime, StartTime and UpdateTime
        /// are computed from them on every read.
        /// </summary>
        [JsonProperty(PropertyName = "end_time")]
        public virtual string EpochEndTime { get; set; }

        [JsonProperty(PropertyName = "start_time")]
        public virtual string EpochStartTime { get; set; }

        [JsonProperty(PropertyName = "updated_time")]
        public string EpochUpdateTime { get; set; }

        [JsonProperty(PropertyName = "eid")]
        public string EventId { get; set; }

        [JsonProperty(PropertyName = "pic_big")]
        public string EventLargeThumbnailUri { get; set; }

        [JsonProperty(PropertyName = "pic_square")]
        public string EventThumbnailUri { get; set; }

        [JsonProperty(PropertyName = "hide_guest_list")]
        public bool HideGuestList { get; set; }

        [JsonProperty(PropertyName = "host")]
        public string Host { get; set; }

        [JsonProperty(PropertyName = "creator")]
        public string HostId { get; set; }

        /// <summary>
        /// HostImage, HostThumbnailUri and HostType have no JSON key, and only HostThumbnailUri is
        /// kept by Write, so HostImage and HostType must be set again after a Read.
        /// </summary>
        public Uri HostImage { get; set; }
        public string HostThumbnailUri { get; set; }
        public EventHostType HostType { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "pic_cover")]
        public Cover CoverPicture
        {
            get { return coverPicture; }
            set
            {
                // The Cover object is kept as given; the derived values below are only updated
                // when it has a Uri.
                coverPicture = value;

                // With a null cover or a null Uri, CoverPictureUri and the offsets keep whatever
                // they held before.
                if (coverPicture != null && coverPicture.Uri != null)
                {
                    this.CoverPictureUri = coverPicture.Uri.AbsoluteUri;

                    double offsetX;
                    // double.TryParse uses the current culture; when parsing fails, the old offset
                    // is left unchanged.
                    if (double.TryParse(coverPicture.OffSetX, out offsetX))
                        this.OffsetX = offsetX;

                    double offsetY;
                    if (double.TryParse(coverPicture.OffSetY, out offsetY))
                        this.OffsetY = offsetY;
                }
            }
        }
        /// <summary>
        /// The address is kept as a string so it can be written by Write, which does not write the
        /// Cover object itself.
        /// </summary>
        public string CoverPictureUri { get; set; }

        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        [JsonProperty(PropertyName = "privacy")]
        public string Privacy { get; set; }

        public string PrivacyString
        {
            get
            {
                // A missing privacy value gives null instead of sending null to Enum.Parse.
                if (Privacy == null)
                    return null;
                EventPrivacy privacy;
                try
                {
                    // The parse ignores case, so "OPEN" and "open" both give EventPrivacy.Open;
                    // any text that is not a name of the enum throws and ends up as null.
                    privacy = (EventPrivacy)Enum.Parse(typeof(EventPrivacy), this.Privacy, true);
                }
                catch
                {
                    return null;
                }

                // A numeric string such as "7" parses without error but matches no case, so it
                // also returns null.
                switch (privacy)
                {
                    case EventPrivacy.Open:
                        return StringLibrary.LabelPrivacySettingOpen;
                    case EventPrivacy.Friends:
                        return StringLibrary.LabelPrivacySettingFriends;
                    case EventPrivacy.Secret:
                        return StringLibrary.LabelPrivacySettingSecret;
                    default:
                        return null;
                }
            }

        }

        public RsvpType Rsvp { get; set; }
        public string RsvpString
        {
            get
            {
                // Rsvp has no JSON key, so it is set elsewhere or restored by Read; an unknown
                // enum value gives null.
                switch (Rsvp)
                {
                    case RsvpType.Attending:
                        return StringLibrary.LabelRsvpStatusAttending;
                    case RsvpType.Maybe:
                        return StringLibrary.LabelRsvpStatusMaybe;
                    case RsvpType.Declined:
                        return StringLibrary.LabelRsvpStatusDeclined;
                    case RsvpType.NoReply:
                        return StringLibrary.LabelRsvpStatusNoReply;
                    default:
                        return null;
                }
            }
        }

        public DateTime StartTime
        {
            // Same scheme as EndTime: an empty EpochStartTime maps to DateTime.MinValue, and
            // setting MinValue stores an empty string.
            get { return string.IsNullOrEmpty(EpochStartTime) ? DateTime.MinValue : DateHelper.ConvertToDateTime(EpochStartTime); }
            set { EpochStartTime = value == DateTime.MinValue ? string.Empty : DateHelper.GetDateTimeString(value); }
        }
        public string StartTimeFormatted
        {
            get
            {
                // A start time of exactly midnight is taken to mean no time of day, so 00:00:00
                // uses the date-only format while 09:30:00 uses the full format.
                return StartTime == DateTime.MinValue ? null :
                    StartTime.TimeOfDay == new TimeSpan(0, 0, 0) ?
                    StartTime.ToString(StringLibrary.LabelTextEventDateFormatNoTime) :
                    StartTime.ToString(StringLibrary.LabelTextEventDateFormat);
            }
        }

        public DateTime UpdateTime
        {
            // Read-only; it changes only when EpochUpdateTime is set, by JSON or by Read.
            get { return string.IsNullOrEmpty(EpochUpdateTime) ? DateTime.MinValue : DateHelper.ConvertToDateTime(EpochUpdateTime); }
        }

        [JsonProperty(PropertyName = "venue")]
        public Location Venue { get; set; }

        public string VenueFormatted
        {
            // GetDisplayLocation returns null for a null Venue, so this does not throw when no
            // venue was given.
            get { return this.Venue.GetDisplayLocation(); }
        }

        /// <summary>
        /// The fields must be read in exactly the order Write puts them; Venue, CoverPicture,
        /// TotalInvited, HostImage and HostType are not in the stream.
        /// </summary>
        void IBinarySerializable.Read(BinaryReader reader)
        {
            this.HostId = reader.ReadString();
            this.Description = reader.ReadString();
            this.EventId = reader.ReadString();
            this.HideGuestList = reader.ReadBoolean();
            this.Host = reader.ReadString();
            this.Name = reader.ReadString();
            this.EpochEndTime = reader.ReadString();
            this.EpochStartTime = reader.ReadString();
            this.EpochUpdateTime = reader.ReadString();
            this.Privacy = reader.ReadString();
            this.EventThumbnailUri = reader.ReadString();
            this.EventLargeThumbnailUri = reader.ReadString();
            // After Read, CoverPicture is null while CoverPictureUri and the offsets hold the
            // saved values.
            this.CoverPictureUri = reader.ReadString();
            this.HostThumbnailUri = reader.ReadString();
            this.OffsetX = reader.ReadDouble();
            this.OffsetY = reader.ReadDouble();
            this.CanRespond = reader.ReadBoolean();
            this.Location = reader.ReadString();
            // The int is cast with no check, so a value outside RsvpType makes RsvpString return
            // null.
            this.Rsvp = (RsvpType)reader.ReadInt32();
        }

        /// <summary>
        /// Stores Rsvp as an int; changing the order or set of fields here makes older saved
        /// streams unreadable unless Read changes to match.
        /// </summary>
        void IBinarySerializable.Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.HostId);
            writer.WriteSafeString(this.Description);
            writer.WriteSafeString(this.EventId);
            writer.Write(this.HideGuestList);
            writer.WriteSafeString(this.Host);
            writer.WriteSafeString(this.Name);
            writer.WriteSafeString(this.EpochEndTime);
            writer.WriteSafeString(this.EpochStartTime);
            writer.WriteSafeString(this.EpochUpdateTime);
            writer.WriteSafeString(this.Privacy);
            writer.WriteSafeString(this.EventThumbnailUri);
            writer.WriteSafeString(this.EventLargeThumbnailUri);
            writer.WriteSafeString(this.CoverPictureUri);
            writer.WriteSafeString(this.HostThumbnailUri);
            writer.Write(this.OffsetX);
            writer.Write(this.OffsetY);
            writer.Write(this.CanRespond);
            writer.WriteSafeString(this.Location);
            writer.Write((int)this.Rsvp);
        }
    }
}
