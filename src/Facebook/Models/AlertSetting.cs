/*
 * Notification preferences for one delivery channel: ten boolean flags bound from JSON. Each flag
 * is paired with a status property that maps true to the localized On label and false to Off for
 * display. Write and Read store the ten flags as consecutive booleans in declaration order, so the
 * cached form has no field names and depends entirely on that order.
 */
using System.IO;
using Facebook.Extensions;
using Facebook.Localization;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class AlertSetting :IBinarySerializable
    {

        [JsonProperty(PropertyName = "wall")]
        public bool Wall { get; set; }

        [JsonProperty(PropertyName = "photo_tag")]
        public bool PhotoTag { get; set; }

        [JsonProperty(PropertyName = "friend")]
        public bool Friend { get; set; }

        [JsonProperty(PropertyName = "friend_confirmed")]
        public bool FriendConfirmed { get; set; }

        [JsonProperty(PropertyName = "photo_comment_tagged")]
        public bool PhotoCommentTagged { get; set; }

        [JsonProperty(PropertyName = "photo_comment")]
        public bool PhotoComment { get; set; }

        [JsonProperty(PropertyName = "feed_comment")]
        public bool FeedComment { get; set; }

        [JsonProperty(PropertyName = "photo_reply")]
        public bool PhotoReply { get; set; }

        [JsonProperty(PropertyName = "feed_comment_reply")]
        public bool FeedCommentReply { get; set; }

        /// <summary>
        /// The JSON key msg maps to Message, the tenth and last flag in the binary layout.
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public bool Message { get; set; }

        /// <summary>
        /// Each status property reads its flag on every access and holds no state of its own, so it
        /// changes only when the flag changes.
        /// </summary>
        public string WallStatus
        {
            get
            {
                return Wall ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string PhotoTagStatus
        {
            get
            {
                return PhotoTag ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string FriendStatus
        {
            get
            {
                return Friend ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string FriendConfirmedStatus
        {
            get
            {
                return FriendConfirmed ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string PhotoCommentTaggedStatus
        {
            get
            {
                return PhotoCommentTagged ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string PhotoCommentStatus
        {
            get
            {
                return PhotoComment ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string FeedCommentStatus
        {
            get
            {
                return FeedComment ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string PhotoReplyStatus
        {
            get
            {
                return PhotoReply ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        public string FeedCommentReplyStatus
        {
            get
            {
                return FeedCommentReply ? StringLibrary.LabelOn : StringLibrary.LabelOff;            
            }
        }

        public string MessageStatus
        {
            get
            {
				return Message ? StringLibrary.LabelOn : StringLibrary.LabelOff;
            }
        }

        /// <summary>
        /// Writes ten one-byte booleans in this fixed order. Adding a flag means appending it here
        /// and in Read at the same position; otherwise every later flag shifts.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Wall);
            writer.Write(PhotoTag);
            writer.Write(Friend);
            writer.Write(FriendConfirmed);
            writer.Write(PhotoCommentTagged);
            writer.Write(PhotoComment);
            writer.Write(FeedComment);
            writer.Write(PhotoReply);
            writer.Write(FeedCommentReply);
            writer.Write(Message);
        }

        /// <summary>
        /// Reads the flags back in Write's order; a stream written with a different set of flags
        /// would assign them to the wrong properties.
        /// </summary>
        public void Read(BinaryReader reader)
        {
			Wall = reader.ReadBoolean();
			PhotoTag = reader.ReadBoolean();
			Friend = reader.ReadBoolean();
			FriendConfirmed = reader.ReadBoolean();
            PhotoCommentTagged = reader.ReadBoolean();
            PhotoComment = reader.ReadBoolean();
            FeedComment = reader.ReadBoolean();
            PhotoReply = reader.ReadBoolean();
            FeedCommentReply = reader.ReadBoolean();
            Message = reader.ReadBoolean();
        }
    }
}
