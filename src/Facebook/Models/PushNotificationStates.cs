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
        Unknown,

        /// <summary>
        /// The push option that disables notifications; the same value as None
        /// </summary>
        PushOptionNone = None,

        /// <summary>
        /// The push option for tile-only notifications; the same value as TileOnly
        /// </summary>
        PushOptionTileOnly = TileOnly,

        /// <summary>
        /// The push option for toast and tile notifications; the same value as ToastsAndTiles
        /// </summary>
        PushOptionAll = ToastsAndTiles
    }
}
