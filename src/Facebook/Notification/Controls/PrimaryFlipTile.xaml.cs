/*
 * Main tile control that shows one cover image in two elements plus a profile image; text styling
 * does not apply, and IDataContext forwards to the UserControl DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Facebook.Notification.Controls;
using Facebook.Views;
using Facebook.Models;
using System.Windows.Media.Imaging;

namespace Facebook.Notification.Controls
{
    public partial class PrimaryFlipTile : UserControl, IFlipTileUserControl, IDataContext
    {
        public PrimaryFlipTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The same image goes to both cover elements so the faces match.
        /// </summary>
        public void SetImage(BitmapImage image)
        {
            this.CoverPhotoImage.Source = image;
            this.FrontCoverPhotoImage.Source = image;
        }

        public void SetProfileImage(BitmapImage image)
        {
            // Unlike the other tiles, a null image here does not collapse the element.
            this.ProfilePhotoImage.Source = image;
        }

        public void SetTextStyle(string textStyleKey)
        {
            // N/A
            return;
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
