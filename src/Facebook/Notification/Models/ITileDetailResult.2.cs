/*
 * Declares a result that carries a sender user and a flag for whether a secondary tile was
 * updated.
 */
using Facebook.Models;

namespace Facebook.Notification.Models
{
    public interface ITileDetailResult
    {
        User Sender { get; set; }
        bool HaveUpdatedSecondaryTile { get; set; }
    }
}
