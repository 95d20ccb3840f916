namespace Facebook.Models.Messaging
{
    /// <summary>
    /// Folder types for messages
    /// </summary>
    public enum MessagingFolder
    {
        /// <summary>
        /// The folder is inbox.
        /// </summary>
        Inbox,

        /// <summary>
        /// The folder is other.
        /// </summary>
        Other,

        /// <summary>
        /// The folder is spam.
        /// </summary>
        Spam,

        /// <summary>
        /// All folders.
        /// </summary>
        All,

        /// <summary>
        /// The folder is group.
        /// </summary>
        Group
    }
}
