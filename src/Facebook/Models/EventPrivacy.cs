namespace Facebook.Models
{
    /// <summary>
    /// The privacy type the event
    /// </summary>
    public enum EventPrivacy
    {
        /// <summary>
        /// Event is open
        /// </summary>
        Open,

        /// <summary>   
        /// Event is visible to friends
        /// </summary>
        Friends,

        /// <summary>   
        /// Event is secret
        /// </summary>
        Secret,
    }
}
