namespace Facebook.Models
{
    /// <summary>
    /// Different types of wall post.
    /// </summary>
    public enum PostType
    {
        /// <summary>
        /// A story of a new group created.
        /// </summary>
        GroupCreated = 11,

        /// <summary>
        /// A story of a new event created.
        /// </summary>
        EventCreated = 12,

        /// <summary>
        /// A story of a status update.
        /// </summary>
        StatusUpdate = 46, 

        /// <summary>
        /// A story of a post on  wall from other user.
        /// </summary>
        PostOnWallFromOtherUser = 56, 

        /// <summary>
        /// A story of an updated profile picture.
        /// </summary>
        UpdatedProfilePicture = 60,

        /// <summary>
        /// A story of a tagged photo.
        /// </summary>
        TaggedPhoto = 65,

        /// <summary>
        /// A story of a note created.
        /// </summary>
        NoteCreated = 66,

        /// <summary>
        /// A story of a link shared.
        /// </summary>
        LinkPosted = 80,

        /// <summary>
        /// A story of a video posted.
        /// </summary>
        VideoPosted = 128,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        Likes = 161,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        LikesAPhotoOrLink = 245, 

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        PhotosPosted = 247, 

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        AppOrGamesStory = 237,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        CommentCreated = 257,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        ApplicationStory = 272,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        LikesALink = 283,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        CheckIn = 285,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        PostOnTimeline = 295,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        PostInGroup = 308,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        LikesALink1 = 347,

        /// <summary>
        /// A story of a wall post.
        /// </summary>
        UpdatedCoverPhoto = 373,

        /// <summary>
        /// A story of a link shared; the same value as LinkPosted.
        /// </summary>
        Link = LinkPosted,

        /// <summary>
        /// A story of photos posted; the same value as PhotosPosted.
        /// </summary>
        PhotoStories = PhotosPosted
    }
}
