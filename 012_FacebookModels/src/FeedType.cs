namespace Facebook.Models
{
    /// <summary>
    /// Represents the FeedTypes that the user can continue to retreive feeds from
    /// </summary>
    public enum FeedType
    {
        /// <summary>
        /// Represents most recent feed entries
        /// </summary>
        MostRecent,

        /// <summary>
        /// Represents most recent photo feeds
        /// </summary>
        PhotoNews,

        /// <summary>
        /// Represents most recent link feeds
        /// </summary>
        LinkNews,

        /// <summary>
        /// Represents most recent video feeds
        /// </summary>
        VideoNews,

        /// <summary>
        /// Represents current user's friend list
        /// </summary>
        FriendList,

        /// <summary>
        /// Represents a user's wall
        /// </summary>
        UserWall,

        /// <summary>
        /// Represents a page's wall
        /// </summary>
        PageWall,

        /// <summary>
        /// Represents an event's wall
        /// </summary>
        EventWall,

        /// <summary>
        /// Represents an groups's wall
        /// </summary>
        GroupWall,

        /// <summary>
        /// Represents the Place Activity
        /// </summary>
        PlaceActivity,

        /// <summary>
        /// Represents the Events Page
        /// </summary>
        Events,

        /// <summary>
        /// Represents the Pages Pag
        /// </summary>
        Pages,

        /// <summary>
        /// Represents the Top Stories Page
        /// </summary>
        TopStories,

        /// <summary>
        /// Represents the User Dashboard Page
        /// </summary>
        UserDashboard,

        /// <summary>
        /// No Data
        /// </summary>
        None
    }
}
