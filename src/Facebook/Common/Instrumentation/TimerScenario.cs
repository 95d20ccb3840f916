namespace Facebook.Common.Instrumentation
{
    /// <summary>
    /// Provides scenarios which may be timed
    /// </summary>
    public enum TimerScenario
    {
        /// <summary>
        /// No enum value was provided, but this value should never be passed to timing methods
        /// </summary>
        None = 0,

        /// <summary>
        /// The time between the user pressing the device or tile, and the application responding
        /// </summary>
        LaunchTime,

        /// <summary>
        /// Time between a user clicking Post, and the posting of their post being detected
        /// </summary>  
        NewPost,
        
        /// <summary>
        /// Time between a user clicking Post after typing a comment, and the comment being detected as found
        /// </summary>
        CommentOnPost,

        /// <summary>
        /// Time between a user clicking like, and the like being detected as found
        /// </summary>
        LikePost,

        /// <summary>
        /// Time between the navigation event us navigating to News Feed, and the first 10 items rendering
        /// </summary>
        LoadNewsFeed,

        /// <summary>
        /// Time between the current page being the News Feed the and navigation event being fired for messages
        /// </summary>
        JewelsMessagesOpen,

        /// <summary>
        /// Time between the navigation event being fired for the detail page, and it subsequently being updated
        /// </summary>
        MessageDetailOpen,

        /// <summary>
        /// Time between the current page being the News Feed the and navigation event being fired for friend requests
        /// </summary>
        JewelsFriendRequestsOpen,

        /// <summary>
        /// Time between the current page being the News Feed the and navigation event being fired for notifications
        /// </summary>
        JewelsNotificationsOpen,

        /// <summary>
        /// Time between the user starting the image view animation and the animation finishing
        /// </summary>
        ImageOpenedFromNewsFeed,

        /// <summary>
        /// Time between entering the full image view and the animation finishing
        /// </summary>
        HiResImageLoaded,

        /// <summary>
        /// Time between navigation event being fired for the user navigating to the group page, and the time that the
        /// content is loaded
        /// </summary>
        OpenGroup,

        /// <summary>
        /// Time between navigation event being fired for search and the time at which the user results are found
        /// </summary>
        Search,

        /// <summary>
        /// Time between user clicking on a search result and the time at which the content has finished being loaded
        /// </summary>
        UserProfileFromSearch,

        /// <summary>
        /// Time between a navigation event occurring for album listing and the time at which the albums are displayed
        /// </summary>
        AlbumListLoad,

        /// <summary>
        /// Time between a navigation event occurring for an album and the time at which the photos are displayed
        /// </summary>
        AlbumLoad,

        /// <summary>
        /// Time between a navigation event occurring for posting a message, and the time at which the message content is
        /// found to have been sent
        /// </summary>
        MessagePost,

        /// <summary>
        /// Time between the navigation event occurring for the user navigating to the page details, and the time at 
        /// which the content is successfully loaded
        /// </summary>
        OpenPageDetails,

        /// <summary>
        /// The time from the user manually pulls to refresh and the feed content finishing loading
        /// </summary>
        PullToRefresh,

        /// <summary>
        /// The time between navigating to next feed page and the new feed content finishing loading
        /// </summary>
        NextFeedPage,

        /// <summary>
        /// Time between switching feed type and the feed content finishing loading
        /// </summary>
        SwitchingFeedType,

        /// <summary>
        /// The time between the user tapping back to news feed and content becomes visible
        /// </summary>
        JewelsBackToHome,

        /// <summary>
        /// Time from the moment the user taps on the activity tile to the moment the activity page screen appears.
        /// </summary>
        NewsFeedItemDisplayed,

        /// <summary>
        /// Time between the user tapping the app and the feed being ready
        /// </summary>
        TapToStart,

        /// <summary>
        /// Time between the navigation and the app being active
        /// </summary>
        NavigationToAppActive,

        /// <summary>
        /// Time between the tiles loading and the app being active
        /// </summary>
        TilesLoadedToAppActive,

        /// <summary>
        /// Time between the app being active and the tiles starting to load
        /// </summary>
        AppActiveToTilesLoadStart,

        /// <summary>
        /// Time the tiles take to load after the app is active
        /// </summary>
        AppActiveToTilesLoadDuration,

        /// <summary>
        /// Time between the app being active and the feed being ready
        /// </summary>
        AppActiveToFeedReady,

        /// <summary>
        /// Time to the first load of the feed from the memory cache
        /// </summary>
        FirstLoadFromMemCache,

        /// <summary>
        /// Time to load the friend requests
        /// </summary>
        FriendRequestsLoad,

        /// <summary>
        /// Time to load the messages
        /// </summary>
        MessagesLoad,

        /// <summary>
        /// Time to load the notifications
        /// </summary>
        NotificationsLoad,

        /// <summary>
        /// Time to show the search results
        /// </summary>
        SearchView,

        /// <summary>
        /// Time to load an album
        /// </summary>
        FacebookAlbum,

        /// <summary>
        /// Time to load the message threads from the web
        /// </summary>
        MessagingLoadThreadsFromWeb,

        /// <summary>
        /// Time to load the notification page
        /// </summary>
        NotificationPageLoad,

        /// <summary>
        /// Time to load a message thread
        /// </summary>
        MessagePageThreadLoad,

        /// <summary>
        /// Time to launch the group page
        /// </summary>
        GroupsPageLaunch,

        /// <summary>
        /// Time to interact with the user photos
        /// </summary>
        TtiUserPhotos,

        /// <summary>
        /// Time to load the requests page
        /// </summary>
        RequestPage
    }
}
