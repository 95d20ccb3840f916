/*
 * Application bar icon button that keeps the AppBarButtons value it was created with, so a handler
 * can read which button it is.
 */
using Microsoft.Phone.Shell;

namespace Facebook.Services
{
    public class AppBarButton : ApplicationBarIconButton
    {
        public AppBarButton(AppBarButtons buttonType)
        {
            this.ButtonType = buttonType;
        }

        public AppBarButtons ButtonType { get; set; }
    }
}
