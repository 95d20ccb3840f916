using System.IO;
using Facebook.Extensions;

namespace Facebook.ViewModels
{
    public class JewelsData : IBinarySerializable
    {
        /// <summary>
        /// The number of new messages.
        /// </summary>
        public int UnseenMessagesCount { get; set; }

        /// <summary>
        /// The number of new friend requests.
        /// </summary>
        public int UnseenFriendRequestCount { get; set; }

        /// <summary>
        /// The number of new notifications.
        /// </summary>
        public int UnseenNotificationsCount { get; set; }

        /// <summary>
        /// The number of unread messages.
        /// </summary>
        public int UnreadMessagesCount { get; set; }

        #region IBinarySerializer

        /// <summary>
        /// Reads the object from a binary reader stream.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(BinaryReader reader)
        {
            UnseenNotificationsCount = reader.ReadInt32();
            UnseenMessagesCount = reader.ReadInt32();
            UnseenFriendRequestCount = reader.ReadInt32();
            UnreadMessagesCount = reader.ReadInt32();
        }

        /// <summary>
        /// Writes the object to a binary writer stream.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(UnseenNotificationsCount);
            writer.Write(UnseenMessagesCount);
            writer.Write(UnseenFriendRequestCount);
            writer.Write(UnreadMessagesCount);
        }

        #endregion
    }
}
