namespace Facebook.Common
{
    /// <summary>
    /// Represents internal Facebook deep linking schemes
    /// </summary>
    public enum DeepLinkScheme
    {
        /// <summary>
        /// Display authorization page with scope
        /// </summary>
        Authorize,

        /// <summary>
        /// Display profile
        /// </summary>
        Profile,

        /// <summary>
        /// Display groups
        /// </summary>
        Groups,

        /// <summary>
        /// Display events
        /// </summary>
        Events,

        /// <summary>
        /// Display pages
        /// </summary>
        Pages,

        /// <summary>
        /// New post
        /// </summary>
        NewPost,

        /// <summary>
        /// Lock screen settings
        /// </summary>
        LockScreenSettings,

        /// <summary>
        /// Specific liked|commented post
        /// </summary>
        SpecificPost,

        /// <summary>
        /// Specific status
        /// </summary>
        SpecificStatus,

        /// <summary>
        /// Comments and likes list
        /// </summary>
        CommentsLikes,

        /// <summary>
        /// Check-in
        /// </summary>
        Checkin,

        /// <summary>
        /// Specific photo
        /// </summary>
        Photo,

        /// <summary>
        /// Specific online media
        /// </summary>
        ViewOnlineMedia,

        /// <summary>
        /// People hub contact card title extension link
        /// </summary>
        ContactCardExtension,

        /// <summary>
        /// Write on a user's or page's wall
        /// </summary>
        WriteOnWall,

        /// <summary>
        /// None found (no conversion will take place)
        /// </summary>
        None,

        /// <summary>
        /// Unknown scheme
        /// </summary>
        Unknown,

        /// <summary>
        /// Lock screen settings
        /// </summary>
        LockScreen,

        /// <summary>
        /// Display a group
        /// </summary>
        Group,

        /// <summary>
        /// Display an event
        /// </summary>
        Event,

        /// <summary>
        /// Display a page
        /// </summary>
        Page,

        /// <summary>
        /// Display a user profile
        /// </summary>
        User,

        /// <summary>
        /// Display a photo
        /// </summary>
        ProfilePic,

        /// <summary>
        /// Display an online photo
        /// </summary>
        OnlineProfilePic,

        /// <summary>
        /// New status post
        /// </summary>
        Status,

        /// <summary>
        /// Specific post
        /// </summary>
        Post,

        /// <summary>
        /// Specific status update
        /// </summary>
        StatusUpdate,

        /// <summary>
        /// Single sign-on authorization
        /// </summary>
        SingleSignOn
    }
}
