/*
 * Models one notification loaded from JSON or the binary cache. Times are kept as epoch strings,
 * and CreatedTime and UpdatedTime convert them through DateHelper in both directions, with
 * DateTime.MinValue as the empty value. The binary form includes every stored field, so values set
 * after loading are kept across a cache round trip.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models
{
    /// <summary>
    /// One notification row of the notification queries. Sender and SenderPicture have no column:
    /// the list view model copies them from the sender's user row, and the filled list is cached.
    /// </summary>
    [JsonObject]
    public class Notification : IBinarySerializable
    {
        [JsonProperty(PropertyName = "body_html")]
        public string BodyHtml { get; set; }

        [JsonProperty(PropertyName = "body_text")]
        public string BodyText { get; set; }

        /// <summary>
        /// Computed from EpochCreatedTime in both directions; an empty epoch reads as MinValue.
        /// </summary>
        public DateTime CreatedTime
        {
            get
            {
                // A null or empty epoch string gives MinValue without calling DateHelper.
                return !string.IsNullOrEmpty(EpochCreatedTime) ? DateHelper.ConvertToDate(EpochCreatedTime) : DateTime.MinValue;
            }
            set
            {
                // MinValue is stored as an empty string so that the getter returns MinValue again,
                // which keeps the round trip stable. Any other date goes through
                // DateHelper.ConvertToUnixTime.
                EpochCreatedTime = value == DateTime.MinValue ? string.Empty : DateHelper.ConvertToUnixTime(value);
            }
        }

        [JsonProperty(PropertyName = "created_time")]
        public string EpochCreatedTime { get; set; }

        [JsonProperty(PropertyName = "updated_time")]
        public string EpochUpdatedTime { get; set; }

        [JsonProperty(PropertyName = "icon_url")]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "notification_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "is_unread")]
        public bool IsUnread { get; set; }

        [JsonProperty(PropertyName = "href")]
        public string Link { get; set; }

        [JsonProperty(PropertyName = "object_id")]
        public string ObjectId { get; set; }

        [JsonProperty(PropertyName = "object_type")]
        public string ObjectType { get; set; }

        public string Sender { get; set; }

        [JsonProperty(PropertyName = "sender_id")]
        public string SenderId { get; set; }

        public string SenderPicture { get; set; }

        [JsonProperty(PropertyName = "title_html")]
        public string TitleHtml { get; set; }

        [JsonProperty(PropertyName = "title_text")]
        public string TitleText { get; set; }

        /// <summary>
        /// Computed from EpochUpdatedTime in both directions; an empty epoch reads as MinValue.
        /// </summary>
        public DateTime UpdatedTime
        {
            get
            {
                // Same rule as CreatedTime, applied to the update time.
                return !string.IsNullOrEmpty(EpochUpdatedTime) ? DateHelper.ConvertToDate(EpochUpdatedTime) : DateTime.MinValue;
            }
            set
            {
                EpochUpdatedTime = value == DateTime.MinValue ? string.Empty : DateHelper.ConvertToUnixTime(value);
            }
        }

        /// <summary>
        /// Reads fifteen fields in the same order and with the same types as Write, with IsUnread
        /// as the only bool. The DateTime properties are not stored, only their epoch strings.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            BodyHtml = reader.ReadString();
            BodyText = reader.ReadString();
            EpochCreatedTime = reader.ReadString();
            EpochUpdatedTime = reader.ReadString();
            Icon = reader.ReadString();
            Id = reader.ReadString();
            IsUnread = reader.ReadBoolean();
            Link = reader.ReadString();
            ObjectId = reader.ReadString();
            ObjectType = reader.ReadString();
            Sender = reader.ReadString();
            SenderId = reader.ReadString();
            SenderPicture = reader.ReadString();
            TitleHtml = reader.ReadString();
            TitleText = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(BodyHtml);
            writer.WriteSafeString(BodyText);
            writer.WriteSafeString(EpochCreatedTime);
            writer.WriteSafeString(EpochUpdatedTime);
            writer.WriteSafeString(Icon);
            writer.WriteSafeString(Id);
            // IsUnread is written as a single bool between Id and Link, and Read expects it there.
            writer.Write(IsUnread);
            writer.WriteSafeString(Link);
            writer.WriteSafeString(ObjectId);
            writer.WriteSafeString(ObjectType);
            writer.WriteSafeString(Sender);
            writer.WriteSafeString(SenderId);
            writer.WriteSafeString(SenderPicture);
            writer.WriteSafeString(TitleHtml);
            writer.WriteSafeString(TitleText);
        }
    }
}
