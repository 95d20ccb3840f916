/*
 * Tile control with front and back icons, a cover image, a profile image and a stylable front
 * title; the Uri constructor sets both icons from one page icon, and IDataContext forwards to the
 * UserControl DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Facebook.Views;

namespace Facebook.Notification.Controls
{
    public partial class GroupFlipTileControl : UserControl, IFlipTileUserControl, IDataContext
    {
        public GroupFlipTileControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the named elements exist before their
        /// sources are set.
        /// </summary>
        public GroupFlipTileControl(Uri pageIcon) : this()
        {
            // If no icon, remove binding.
            if (pageIcon == null)
            {
                this.FrontIcon.Source = null;
                this.BackIcon.Source = null;
                return;
            }

            // One BitmapImage instance serves both icons, so both faces show the same picture.
            BitmapImage img = new BitmapImage { UriSource = pageIcon };
            this.FrontIcon.Source = img;
            this.BackIcon.Source = img;
        }

        public void SetImage(BitmapImage image)
        {
            this.CoverPhotoImage.Source = image;
        }

        public void SetProfileImage(BitmapImage image)
        {
            // If no image found, remove binding.
            this.ProfilePhotoImage.Source = image;
            if (image == null)
            {
                // Once collapsed, the profile image stays hidden even if a non-null image is set
                // later.
                this.ProfilePhotoImage.Visibility = Visibility.Collapsed;
            }
        }

        public void SetTextStyle(string textStyleKey)
        {
            // Looks the key up in this control's own Resources; a value that is not a Style leaves
            // the title unchanged.
            Style style = Resources[textStyleKey] as Style;
            if (style != null)
            {
                this.FrontTitle.Style = style;
            }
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
