namespace Facebook.Models.Messaging
{
    /// <summary>
    /// Object address types
    /// </summary>
    public enum ObjectAddressType
    {
        /// <summary>
        /// Event type is page.
        /// </summary>
        Page = 1,

        /// <summary>
        /// Event type is event.
        /// </summary>
        Event,

        /// <summary>
        /// Event type is group.
        /// </summary>
        Group,

        /// <summary>
        /// Event type is unknown.
        /// </summary>
        Unknown
    }
}
