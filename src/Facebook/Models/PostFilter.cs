namespace Facebook.Models
{
    /// <summary>
    /// Represents the data contained in the wall post query
    /// </summary>
    public enum PostFilter
    {
        /// <summary>
        /// Show all post types
        /// </summary>
        None = 0,

        /// <summary>
        /// Only post by the owner
        /// </summary>
        OwnerOnly = 1,

        /// <summary>
        /// Shows that came from owner and that they posted to user's wall 
        /// </summary>
        FriendsOrFansOnly = 2,

        /// <summary>
        /// Show all posts
        /// </summary>
        All = 3,

        /// <summary>
        /// Show only the wall posts
        /// </summary>
        WallPosts = 4,

        /// <summary>
        /// Only posts by others than the owner
        /// </summary>
        Posts = 5,

        /// <summary>
        /// Only posts by the owner
        /// </summary>
        Wall = 6,

        /// <summary>
        /// Only the content from other users
        /// </summary>
        AllowedOnly = 7,

        /// <summary>
        /// Show posts by the owner and by others
        /// </summary>
        Both = 8,

        /// <summary>
        /// Only status posts
        /// </summary>
        Status = 9
    }
}
