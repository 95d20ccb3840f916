/*
 * Holds string identifiers that name notification types, grouped roughly by friend, group,
 * comment, photo, mention, wall, message, event, place and other activity. Each is a const, so its
 * value is copied into any code that reads it when that code is compiled, and changing a value
 * means rebuilding those callers. Several names differ from their values, so callers should
 * compare against the constant and not a string built from the name.
 */
namespace Facebook.Notification
{
    public static class TypeConstants
    {
        /// <summary>
        /// The value is the bare word "friend", so it differs from FriendConfirmed only by that
        /// suffix.
        /// </summary>
        public const string FriendRequest = "friend";
        public const string FriendConfirmed = "friend_confirmed";
        public const string GroupActivity = "group_activity";
        public const string GroupComment = "group_comment";
        public const string ItemComment = "item_comment";
        public const string ItemReply = "item_reply";
        public const string TaggedWithStory = "tagged_with_story";
        public const string FeedComment = "feed_comment";
        public const string FeedCommentReply = "feed_comment_reply";
        public const string CloseFriendActivity = "close_friend_activity";
        public const string PhotoComment = "TypeConstants.PhotoComment";
        /// <summary>
        /// Two photo-comment constants hold different values, so a check meant to catch photo
        /// comments must test both.
        /// </summary>
        public const string PhotoComment2 = "photo_comment";
        public const string PhotoReply = "photo_reply";
        public const string PhotoTaggedByNonOwner = "photo_tagged_by_non_owner";
        public const string PhotoMadeProfilePicture = "photo_made_profile_pic";
        public const string PhotoCommentTagged = "photo_comment_tagged";
        public const string PhotoTagRequest = "photo_tag_request";
        public const string PhotoTag = "photo_tag";
        public const string Mention = "mention";
        public const string CommentMention = "comment_mention";
        public const string Wall = "wall";
        public const string ShareWallCreate = "share_wall_create";
        public const string VideoWallCreate = "video_wall_create";
        /// <summary>
        /// The message type is the short form "msg".
        /// </summary>
        public const string Message = "msg";
        /// <summary>
        /// The event constants use two prefixes, "plan_" and "event_", so grouping them by prefix
        /// alone would miss some.
        /// </summary>
        public const string EventUserInvited = "plan_user_invited";
        public const string EventInvite = "event_invite";
        public const string EventUserJoined = "plan_user_joined";
        public const string EventReminder = "plan_reminder";
        public const string EventCancelled = "event_cancel";
        /// <summary>
        /// Birthday reminders carry the Event name, but their value has neither event prefix.
        /// </summary>
        public const string EventBirthdayReminder = "birthday_reminder";
        public const string EventWall = "event_wall";
        public const string PlaceTaggedInCheckin = "place_tagged_in_checkin";
        public const string PlaceCheckinNearby = "place_checkin_nearby";
        public const string OpenGraphActionCloseFriend = "open_graph_action_close_friends";
        public const string AdvertTip = "aymt_tip";
    }
}
