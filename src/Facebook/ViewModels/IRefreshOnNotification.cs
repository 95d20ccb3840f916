/*
 * Lets an implementer say whether a notification's target id concerns it.
 */
namespace Facebook.ViewModels
{
    public interface IRefreshOnNotification
    {
        bool IsRelevantNotification(string targetId);
    }
}
