/*
 * Application bar menu item that keeps the AppBarMenuItems value it was created with, so a handler
 * can read which item it is.
 */
using Microsoft.Phone.Shell;

namespace Facebook.Services
{
    public class AppBarMenuItem : ApplicationBarMenuItem
    {
        public AppBarMenuItem(AppBarMenuItems itemType)
        {
            this.MenuItemType = itemType;
        }

        public AppBarMenuItems MenuItemType { get; set; }
    }
}
