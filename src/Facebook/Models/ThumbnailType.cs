namespace Facebook.Models
{
    /// <summary>
    /// The thumnail type from getRecentLinksForPost
    /// </summary>
    public enum ThumbnailType
    {
        /// <summary>
        /// This is a regular link
        /// </summary>
        Link,

        /// <summary>
        /// This is a video link 
        /// </summary>
        Video,

        /// <summary>
        /// This is a photo link
        /// </summary>
        Photo,

        /// <summary>
        /// This is the "other" category which is ppt, fla etc
        /// </summary>
        Other,

        /// <summary>
        /// This is a swf object
        /// </summary>
        Swf
    }
}
