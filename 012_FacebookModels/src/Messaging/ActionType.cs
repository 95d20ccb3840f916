namespace Facebook.Models.Messaging
{
    /// <summary>
    /// Action types that are possible
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Subscribed
        /// </summary>
        Subscribe,

        /// <summary>
        /// Unsubscribed
        /// </summary>
        Unsubscribe
    }
}
