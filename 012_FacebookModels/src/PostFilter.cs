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
    }
}
