/*
 * Builds the photo view's application bar from AppBarService with black background and white
 * foreground, starts every item disabled, and exposes it as ApplicationBar.
 * IsPhotoManipulationEnabled reads and writes the bar's menu-enabled flag directly.
 */
using System.Windows.Media;
using Microsoft.Phone.Shell;
using Facebook.Services;

namespace Facebook.ViewModels
{
    public class PhotoAppBarViewModel
    {
        private readonly ApplicationBar contentBar;

        public PhotoAppBarViewModel()
        {
            contentBar = AppBarService.Current.GetAppBar(ApplicationBarMode.Default, .99);
            contentBar.BackgroundColor = Colors.Black;
            contentBar.ForegroundColor = Colors.White;


            // Nothing here re-enables the items; only the menu is toggled, through
            // IsPhotoManipulationEnabled.
            AppBarService.Current.ToggleAllEnabled(this.contentBar, false);

            ApplicationBar = contentBar;
        }

        public ApplicationBar ApplicationBar { get; set; }

        public bool IsPhotoManipulationEnabled
        {
            get
            {
                return contentBar.IsMenuEnabled;
            }
            set
            {
                contentBar.IsMenuEnabled = value;
            }
        }
    }
}
