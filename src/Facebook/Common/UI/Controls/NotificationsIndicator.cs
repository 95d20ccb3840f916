using System.Windows.Controls;

namespace Facebook.Common.UI.Controls
{
    /// <summary>
    /// The jewel counts control a page can show in its header.
    /// </summary>
    public class NotificationsIndicator : Control
    {
    }
}
