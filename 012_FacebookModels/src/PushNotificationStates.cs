namespace Facebook.Models
{
    /// <summary>
    /// The Push Notification State
    /// Enables app to run as a lock screen app.
    /// </summary>
    public enum PushNotificationStates
    {
        /// <summary>
        /// Notifications are disabled
        /// </summary>
        None,

        /// <summary>
        /// The app should receive tile-only notifications
        /// </summary>
        TileOnly,

        /// <summary>
        /// The app should receive both toast and tile notifications
        /// </summary>
        ToastsAndTiles,

        /// <summary>
        /// This state should not be returned after an attempt to set the channel state has been made
        /// </summary>
        Unknown
    }
}
