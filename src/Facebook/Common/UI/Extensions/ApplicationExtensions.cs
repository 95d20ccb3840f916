/*
 * Extension helpers on Application that reach the current page, registered lifetime services and
 * the phone's light or dark theme.
 */
using System.Linq;
using Microsoft.Phone.Controls;
using System.Windows;

namespace Facebook.Common.UI.Extensions
{
    public static class ApplicationExtensions
    {
        private const string PhoneLightThemeVisibility = "PhoneLightThemeVisibility";

        public static PhoneApplicationPage GetActivePage(this Application application)
        {
            PhoneApplicationPage activePage = null;

            if (application != null)
            {
                var mainFrame = application.RootVisual as PhoneApplicationFrame;

                if (mainFrame != null)
                {
                    activePage = mainFrame.Content as PhoneApplicationPage;
                }
            }

            return activePage;
        }

        public static T GetService<T>(this Application application)
        {
            // Returns the first lifetime object of type T, or default(T) when none is registered.
            return application.ApplicationLifetimeObjects.OfType<T>().FirstOrDefault();
        }
        public static Theme GetTheme(this Application application)
        {
            // Reads Application.Current rather than the argument; the theme is light only when the
            // PhoneLightThemeVisibility resource is Visible, and dark otherwise.
            var visibility = (Visibility)Application.Current.Resources[PhoneLightThemeVisibility];

            if (visibility == Visibility.Visible)
            {
                return Theme.Light;
            }

            return Theme.Dark;
        }
    }
}
