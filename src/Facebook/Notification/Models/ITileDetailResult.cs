/*
 * Result holders for a background tile update about an event, group, photo or message. Each holds
 * the item found, its sender and sometimes its latest post, plus a flag for whether a secondary
 * tile was updated.
 */
using Facebook.Models.Messaging;

namespace Facebook.Notification.Models
{
    public class BasicEventDetailsResult: ITileDetailResult
    {
        public Facebook.Models.Event FacebookEvent { get; set; }
        public Facebook.Models.Post LastPost { get; set; }
        public Facebook.Models.User Sender { get; set; }
        /// <summary>
        /// Defaults to false until the updating code sets it.
        /// </summary>
        public bool HaveUpdatedSecondaryTile { get; set; }
    }
    
    public class BasicGroupDetailsResult: ITileDetailResult
    {
        public Facebook.Models.Group Group { get; set; }
        public Facebook.Models.Post LastPost { get; set; }
        public Facebook.Models.User Sender { get; set; }
        public bool HaveUpdatedSecondaryTile { get; set; }
    }

    public class BasicPhotoDetailsResult : ITileDetailResult
    {
        public Facebook.Models.Photo Photo { get; set; }
        public Facebook.Models.User Sender { get; set; }
        public bool HaveUpdatedSecondaryTile { get; set; }
    }

    public class BasicMessageDetailsResult : ITileDetailResult
    {
        public Facebook.Models.User Sender { get; set; }
        public bool HaveUpdatedSecondaryTile { get; set; }
        public UnifiedMessage UnifiedMessage { get; set; }
        /// <summary>
        /// Defaults to 0 when it is not set.
        /// </summary>
        public int UnseenCount { get; set; }
    }

    /// <summary>
    /// Unlike the classes above, this one does not implement ITileDetailResult and has no
    /// tile-updated flag.
    /// </summary>
    public class BasicPostDetails
    {
        public Facebook.Models.Post LastPost { get; set; }
        public Facebook.Models.User Sender { get; set; }
    }
}
