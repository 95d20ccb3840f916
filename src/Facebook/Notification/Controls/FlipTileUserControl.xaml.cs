/*
 * Fills a tile control with a cover image and a profile image, and forwards its IDataContext data
 * context to the UserControl's own DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Facebook.Views;
using Facebook.Models;
using Facebook.Localization;

namespace Facebook.Notification.Controls 
{
    public partial class FlipTileUserControl 
        : UserControl, IFlipTileUserControl, IDataContext
    {
        public FlipTileUserControl()
        {
            InitializeComponent();
        }

        public void SetImage(BitmapImage image)
        {
            this.CoverPhotoImage.Source = image;
        }

        public void SetProfileImage(BitmapImage image)
        {
            // Found by name at run time; if the layout has no Image named ProfilePhotoImage, the
            // call does nothing.
            Image img = this.FindName("ProfilePhotoImage") as Image;
            if (img != null)
            {
                img.Source = image;
                // A null image hides the element, and a later non-null image does not make it
                // visible again.
                if (image == null)
                {
                    img.Visibility = Visibility.Collapsed;
                }
            }
        }

		/// <summary>
		/// Text styling is ignored by this tile.
		/// </summary>
		public void SetTextStyle(string textStyleKey)
		{
		}

        object IDataContext.DataContext
        {
            get
            {
                return base.DataContext;
            }

            set
            {
                base.DataContext = value;
            }
        }
	}
}
