using System;
using System.Linq;
using Microsoft.Phone.Shell;

namespace Facebook.Services
{
    /// <summary>
    /// Builds the pages' application bars and passes their button and menu taps on to the page shown.
    /// </summary>
    public class AppBarService
    {
        private static AppBarService current;

        private AppBarService()
        {
        }

        public static AppBarService Current
        {
            get { return current ?? (current = new AppBarService()); }
        }

        public event EventHandler<AppBarEvent> ButtonClick;

        public event EventHandler<AppBarMenuEvent> MenuClick;

        public ApplicationBar GetAppBar(ApplicationBarMode mode, double opacity)
        {
            return new ApplicationBar { Mode = mode, Opacity = opacity, IsVisible = true, IsMenuEnabled = true };
        }

        public void ToggleAllEnabled(ApplicationBar appBar, bool isEnabled)
        {
            foreach (var button in appBar.Buttons.OfType<ApplicationBarIconButton>())
            {
                button.IsEnabled = isEnabled;
            }

            foreach (var menuItem in appBar.MenuItems.OfType<ApplicationBarMenuItem>())
            {
                menuItem.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Raised by a tap on a button of the bar shown.
        /// </summary>
        public void OnButtonClick(AppBarButtons buttonType)
        {
            var handler = this.ButtonClick;
            if (handler != null)
            {
                handler(this, new AppBarEvent(buttonType));
            }
        }

        /// <summary>
        /// Raised by a tap on a menu item of the bar shown.
        /// </summary>
        public void OnMenuClick(AppBarMenuItems itemType)
        {
            var handler = this.MenuClick;
            if (handler != null)
            {
                handler(this, new AppBarMenuEvent(itemType));
            }
        }
    }
}
