/*
 * Check-in record from the API with FQL-style keys such as checkin_id and author_uid, plus actor
 * and place display fields that are set separately and not bound from JSON. Timestamp is computed
 * from the epoch string on each access, and WideMap builds a static map image from the
 * coordinates. Write and Read cache every field, API and display alike, in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Windows;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Utils;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Checkin : IBinarySerializable
    {
        [JsonProperty(PropertyName = "checkin_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "author_uid")]
        public string AuthorId { get; set; }

        [JsonProperty(PropertyName = "page_id")]
        public string PageId { get; set; }

        [JsonProperty(PropertyName = "coords")]
        public Coordinates Coordinates { get; set; }

        /// <summary>
        /// Unix epoch kept as a string; Timestamp converts to and from it through DateHelper, so
        /// this is the only stored time.
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public string EpochTimestamp { get; set; }

        /// <summary>
        /// Has no backing field: the getter parses EpochTimestamp on each call and the setter
        /// overwrites it.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return DateHelper.ConvertToDate(EpochTimestamp);
            }
            set
            {
                EpochTimestamp = DateHelper.ConvertToUnixTime(value);
            }
        }

        [JsonProperty(PropertyName = "tagged_uids")]
        public List<string> TaggedUserIds { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "app_id")]
        public string AppId { get; set; }

        [JsonProperty(PropertyName = "post_id")]
        public string PostId { get; set; }

        [JsonProperty(PropertyName = "target_id")]
        public long TargetID { get; set; }

        [JsonProperty(PropertyName = "target_type")]
        public string TargetType { get; set; }

        /// <summary>
        /// User ID of the person who checked-in.
        /// </summary>
        public string ActorId { get; set; }

        /// <summary>
        /// Display name of the person who checked-in.
        /// </summary>
        public string ActorName { get; set; }

        /// <summary>
        /// Profile picture of the person who checked in
        /// </summary>
        public Uri ActorThumbnail { get; set; }

        /// <summary>
        /// Display name of checked in place.
        /// </summary>
        public string PlaceName { get; set; }

        /// <summary>
        /// Null when there are no coordinates. Otherwise the two pixel sizes are base values scaled
        /// by the content scale factor as a percentage; a factor of 150 gives 250*150/100 = 375 and
        /// 456*150/100 = 684.
        /// </summary>
        public Uri WideMap
        {
            get
            {
                if (this.Coordinates != null)
                {
                    var scaleFactor = ApplicationExtensions.ScaleFactor(Application.Current.Host.Content);
                    return LocationExtensions.GetMapImage(
                        new GeoCoordinate(this.Coordinates.Latitude, this.Coordinates.Longitude),
                        250 * scaleFactor / 100,
                        456 * ApplicationExtensions.ScaleFactor(Application.Current.Host.Content) / 100,
                        false,
                        string.Empty);
                }

                return null;
            }
        }

        public string RelativeTimestamp
        {
            get
            {
                return Timestamp.RelativeDateTime();
            }
        }

        /// <summary>
        /// Copies the JSON-bound fields into a new instance; the TaggedUserIds list is shared by
        /// reference, and Timestamp passes through DateHelper instead of copying EpochTimestamp
        /// directly.
        /// </summary>
        public Checkin Clone()
        {
            return new Checkin
            {
                Id = Id,
                AuthorId = AuthorId,
                PageId = PageId,
                Coordinates = Coordinates,
                Timestamp = Timestamp,
                TaggedUserIds = TaggedUserIds,
                Message = Message,
                AppId = AppId,
                PostId = PostId,
                TargetID = TargetID,
                TargetType = TargetType
            };
        }

        /// <summary>
        /// The cache layout includes the display-only actor and place fields, and Read must match
        /// this order field for field.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(ActorId);
            writer.WriteSafeString(ActorName);
            writer.WriteSafeString(AppId);
            writer.WriteSafeString(AuthorId);
            writer.Write(Coordinates);
            writer.WriteSafeString(EpochTimestamp);
            writer.WriteSafeString(Id);
            writer.WriteSafeString(PageId);
            writer.WriteSafeString(PlaceName);
            writer.WriteSafeString(PostId);
            // Tagged user ids go through the list extension, which Read pairs with ReadList.
            writer.WriteList(TaggedUserIds);
            writer.Write(ActorThumbnail);
            writer.Write(TargetID);
            writer.WriteSafeString(TargetType);
            writer.WriteSafeString(Message);
        }

        public void Read(BinaryReader reader)
        {
            ActorId = reader.ReadString();
            ActorName = reader.ReadString();
            AppId = reader.ReadString();
            AuthorId = reader.ReadString();
            Coordinates = reader.ReadGeneric<Coordinates>();
            EpochTimestamp = reader.ReadString();
            Id = reader.ReadString();
            PageId = reader.ReadString();
            PlaceName = reader.ReadString();
            PostId = reader.ReadString();
            TaggedUserIds = reader.ReadList();
            ActorThumbnail = reader.ReadUri();
            // TargetID is a 64-bit value, so it is read as Int64 to match the long written above.
            TargetID = reader.ReadInt64();
            TargetType = reader.ReadString();
            Message = reader.ReadString();
        }
    }
}
