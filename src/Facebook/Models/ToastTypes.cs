namespace Facebook.Models
{
    /// <summary>
    /// These are the legacy toast/tile types
    /// </summary>
    public enum ToastTypes
    {
        /// <summary>
        /// Wall announcement
        /// </summary>
        wall,

        /// <summary>
        /// Toast type when a photo is directly tagged by a user
        /// </summary>
        photo_tag,

        /// <summary>
        /// Toast type when a photo is tagged in a request
        /// </summary>
        photo_tag_request,

        /// <summary>
        /// Accepting friend request
        /// </summary>
        friend_request,

        /// <summary>
        ///  Friendship confirmation
        /// </summary>
        friend_confirmed,

        /// <summary>
        /// A photo is tagged by a non-owner
        /// </summary>
        photo_tagged_by_non_owner,

        /// <summary>
        /// A photo comment has tagged a user
        /// </summary>
        photo_comment_tagged,

        /// <summary>
        /// A photo comment has tagged a user
        /// </summary>
        photo_comment,

        /// <summary>
        /// A comment on a mobile post
        /// </summary>
        feed_comment,

        /// <summary>
        ///  A comment on a mobile post
        /// </summary>
        item_comment,

        /// <summary>
        /// Reply to a photo comment
        /// </summary>
        photo_reply,

        /// <summary>
        /// Reply to a feed comment
        /// </summary>
        feed_comment_reply,

        /// <summary>
        /// SMS messages from Facebook
        /// </summary>
        msg,

        /// <summary>
        /// Facebook messages associated with Project Orca
        /// </summary>
        orca_message,

        /// <summary>
        /// General friend requests
        /// </summary>
        friend,

        /// <summary>
        /// For new events
        /// </summary>
        shell_event,

        /// <summary>
        /// Photo album comment
        /// </summary>
        shell_album,

        /// <summary>
        /// Photo comment
        /// </summary>
        shell_page,

        /// <summary>
        /// Group things like Adding new member and group wall post
        /// </summary>
        shell_group,

        /// <summary>
        /// RSVPed to the event
        /// </summary>
        plan_user_invited,

        /// <summary>
        /// Event has started
        /// </summary>
        plan_reminder,

        /// <summary>
        /// Reply to comment on status
        /// </summary>
        item_reply,

        /// <summary>
        /// Likely a post-to-wall announcement
        /// </summary>
        share_wall_create,

        /// <summary>
        /// A more direct version of wall
        /// </summary>
        group_activity,

        /// <summary>
        /// Indirect tag on photos, links, etc.
        /// </summary>
        tagged_with_story,

        /// <summary>
        /// Comments on status posts, link posts, etc.
        /// </summary>
        group_comment,

        /// <summary>
        /// Mentioned/@tag in some activity like a group, article or wall post
        /// </summary>
        mention,

        /// <summary>
        /// A photo comment has mentioned a user
        /// </summary>
        comment_mention,

        /// <summary>
        /// Cant be deterimined from toast
        /// </summary>
        Undefined = 28,

        /// <summary>
        /// The toast type could not be read from the toast
        /// </summary>
        Unknown,

        /// <summary>
        /// All types, used for an event tile
        /// </summary>
        All,

        /// <summary>
        /// Group tile
        /// </summary>
        Group,

        /// <summary>
        /// Page tile
        /// </summary>
        Page,

        /// <summary>
        /// Invitation to an event
        /// </summary>
        EventInvitation,

        /// <summary>
        /// An event was updated
        /// </summary>
        EventUpdated,

        /// <summary>
        /// Reminder of an event
        /// </summary>
        EventReminder,

        /// <summary>
        /// Comment on a photo
        /// </summary>
        PhotoComment,

        /// <summary>
        /// A photo was added
        /// </summary>
        PhotoAdded,

        /// <summary>
        /// A page was created
        /// </summary>
        PageCreated,

        /// <summary>
        /// A group was created
        /// </summary>
        GroupCreated,

        /// <summary>
        /// A new member joined a group
        /// </summary>
        NewGroupMember,

        /// <summary>
        /// Friend requests
        /// </summary>
        FriendRequests,

        /// <summary>
        /// Like of a comment on a post
        /// </summary>
        PostCommentLike,

        /// <summary>
        /// Discussion on a post
        /// </summary>
        Discussions,

        /// <summary>
        /// Reply to a comment on a post
        /// </summary>
        PostCommentReply,

        /// <summary>
        /// Post in a group
        /// </summary>
        GroupPost,

        /// <summary>
        /// Suggestion to poke from a page
        /// </summary>
        PagePokeSuggest,

        /// <summary>
        /// New message
        /// </summary>
        NewMessage,

        /// <summary>
        /// New message from outside the social network
        /// </summary>
        NewMesageFromNonFB,

        /// <summary>
        /// Untagged from a photo
        /// </summary>
        UntaggedFromPhoto,

        /// <summary>
        /// A profile photo was added
        /// </summary>
        ProfilePhotoAdd,

        /// <summary>
        /// A profile photo was updated
        /// </summary>
        ProfilePhotoUpdate,

        /// <summary>
        /// Thanks for a post
        /// </summary>
        PostThanks,

        /// <summary>
        /// A profile photo thumbnail was changed
        /// </summary>
        ProfilePhotoThumbnail,

        /// <summary>
        /// A person was tagged
        /// </summary>
        PersonTagged,

        /// <summary>
        /// Request to join a group
        /// </summary>
        GroupJoinRequest,

        /// <summary>
        /// Joined a group with discussion
        /// </summary>
        GroupJoinDiscussion,

        /// <summary>
        /// Group request event
        /// </summary>
        GroupRequREvent,

        /// <summary>
        /// Joined a group without discussion
        /// </summary>
        GroupJoinNoDiscussion,

        /// <summary>
        /// Group requests are disabled
        /// </summary>
        GroupRequestDisabled,

        /// <summary>
        /// Added to a group
        /// </summary>
        GroupAddition
    }
}
