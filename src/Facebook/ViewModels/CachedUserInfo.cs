using System.Collections.Generic;
using System.IO;
using Facebook.Extensions;
using Facebook.Models;

namespace Facebook.ViewModels
{
    public class CachedUserInfo : IBinarySerializable
    {
        /// <summary>
        /// Contact info.
        /// </summary>
        public ContactInfo ContactInfo { get; set; }
        /// <summary>
        /// List of user's friend lists.
        /// </summary>
        public List<FriendList> FriendLists { get; set; }
        /// <summary>
        /// The friendship status.
        /// </summary>
        public FriendStatus FriendStatus { get; set; }
        /// <summary>
        /// Thumbnail uris of friends.
        /// </summary>
        public List<GraphApiFriend> FriendsThumbnailUris { get; set; }
        /// <summary>
        /// Groups' information.
        /// </summary>
        public List<Group> Groups { get; set; }
        /// <summary>
        /// Latest status update.
        /// </summary>
        public StatusMessage LatestStatus { get; set; }
        /// <summary>
        /// Pages' thumnail uris.
        /// </summary>
        public List<Page> LikesThumbnailUris { get; set; }

        public List<Page> Pages { get; set; }
        /// <summary>
        /// Thumbnail uris of photos.
        /// </summary>
        public List<Photo> PhotosThumbnailUris { get; set; }
        /// <summary>
        /// Thumbnail uris of recent subscribers.
        /// </summary>
        public List<User> SubscribersThumbnailUris { get; set; }
        /// <summary>
        /// Thumbnail uris of recent subscriptions.
        /// </summary>
        public List<User> SubscriptionsThumbnailUris { get; set; }
        /// <summary>
        /// Identifier of the album that contains profile pictures.
        /// </summary>
        public string ProfilePictureAlbumId { get; set; }

        public User User { get; set; }

        #region IBinarySerializer

        /// <summary>
        /// Reads the object from a binary reader stream.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(BinaryReader reader)
        {
            User = reader.ReadGeneric<User>();
            Pages = reader.ReadList<Page>();
            Groups = reader.ReadList<Group>();
            FriendLists = reader.ReadList<FriendList>();
            FriendsThumbnailUris = reader.ReadList<GraphApiFriend>();
            LikesThumbnailUris = reader.ReadList<Page>();
            PhotosThumbnailUris = reader.ReadList<Photo>();
            SubscriptionsThumbnailUris = reader.ReadList<User>();
            SubscribersThumbnailUris = reader.ReadList<User>();
            ContactInfo = reader.ReadGeneric<ContactInfo>();
            FriendStatus = (FriendStatus)reader.ReadInt32();
            LatestStatus = reader.ReadGeneric<StatusMessage>();
            ProfilePictureAlbumId = reader.ReadString();
        }

        /// <summary>
        /// Writes the object to a binary writer stream.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(User);
            writer.WriteList(Pages);
            writer.WriteList(Groups);
            writer.WriteList(FriendLists);
            writer.WriteList(FriendsThumbnailUris);
            writer.WriteList(LikesThumbnailUris);
            writer.WriteList(PhotosThumbnailUris);
            writer.WriteList(SubscriptionsThumbnailUris);
            writer.WriteList(SubscribersThumbnailUris);
            writer.Write(ContactInfo);
            writer.Write((int)FriendStatus);
            writer.Write(LatestStatus);
            writer.WriteSafeString(ProfilePictureAlbumId);
        }

        #endregion
    }
}
