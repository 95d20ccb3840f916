/*
 * Event argument types that record which application bar button or menu item raised an event; the
 * value is passed in through each constructor.
 */
using System;

namespace Facebook.Services
{
    public class AppBarEvent : EventArgs
    {
        public AppBarEvent(AppBarButtons button)
        {
            this.AppBarButton = button;
        }

        public AppBarButtons AppBarButton { get; set; }
    }

    public class AppBarMenuEvent : EventArgs
    {
        public AppBarMenuEvent(AppBarMenuItems item)
        {
            this.AppBarMenuItem = item;
        }

        public AppBarMenuItems AppBarMenuItem { get; set; }
    }
}
