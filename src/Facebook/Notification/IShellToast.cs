/*
 * Declares a toast with a title, content and navigation target that Show displays.
 */
using System;
namespace Facebook.Notification
{
    public interface IShellToast
    {
        string Content { get; set; }
        Uri NavigationUri { get; set; }
        string Title { get; set; }
        void Show();
    }
}
