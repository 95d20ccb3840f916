namespace Facebook.Models
{
    /// <summary>
    /// The host type of the event
    /// </summary>
    public enum EventHostType
    {
        /// <summary>
        /// User is the host
        /// </summary>
        User,

        /// <summary>   
        /// Page is the host
        /// </summary>
        Page,

        /// <summary>
        /// User is the host; the same value as User
        /// </summary>
        user = User,

        /// <summary>
        /// Page is the host; the same value as Page
        /// </summary>
        page = Page
    }
}
