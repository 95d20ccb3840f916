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
        None,

        /// <summary>
        /// Represents the news feed of the home page
        /// </summary>
        NewsFeed,

        /// <summary>
        /// Represents the home feed, the fallback of the recent activity feed
        /// </summary>
        Home,

        /// <summary>
        /// The home page's news feed under the name the feed queries use: read through the newsfeed stream filter
        /// </summary>
        HomeNews = NewsFeed,

        /// <summary>
        /// Represents the recent activity feed
        /// </summary>
        RecentActivity,

        /// <summary>
        /// Represents the posts of the members of a friend list
        /// </summary>
        UserGroupsNewsFeed,

        /// <summary>
        /// Represents any other feed read through the newsfeed stream filter
        /// </summary>
        Other,

        /// <summary>
        /// Represents a wall whose posts can be filtered by author
        /// </summary>
        WriteWall,

        /// <summary>
        /// Represents the posts a user wrote on their own wall
        /// </summary>
        UserPrivatePosts,

        /// <summary>
        /// Represents a user's or page's timeline
        /// </summary>
        Timeline,

        /// <summary>
        /// Represents a profile feed shown in the people hub
        /// </summary>
        ProfileFeed,

        /// <summary>
        /// Represents the current user's own feed shown in the people hub
        /// </summary>
        SelfFeed,

        /// <summary>
        /// Represents a feed item shown in the people hub
        /// </summary>
        SocialFeed,

        /// <summary>
        /// Represents an event's feed
        /// </summary>
        EventFeed,

        /// <summary>
        /// Represents a group's feed
        /// </summary>
        GroupFeed,

        /// <summary>
        /// Represents the feed of a single object
        /// </summary>
        FeedObject,

        /// <summary>
        /// Represents a profile's photos
        /// </summary>
        Photos,

        /// <summary>
        /// Represents a profile's videos
        /// </summary>
        Videos,

        /// <summary>
        /// Represents a profile's notes
        /// </summary>
        Notes,

        /// <summary>
        /// Represents the Views feed, to which no photo can be added
        /// </summary>
        Views,

        /// <summary>
        /// Represents the Users feed, to which no photo can be added
        /// </summary>
        Users,

        /// <summary>
        /// Represents a feed read with a multiquery
        /// </summary>
        Multiquery,

        /// <summary>
        /// Represents a shared post
        /// </summary>
        Shared,

        /// <summary>
        /// Represents a post read for a notification
        /// </summary>
        StreamSecondary,

        /// <summary>
        /// Represents the current user's own feed
        /// </summary>
        Me,

        /// <summary>
        /// Represents a status post
        /// </summary>
        Status
    }
}
