/*
 * Declares a flip tile view that takes a data context, a main image, a profile image and a text
 * style key.
 */
using System.Windows.Media.Imaging;

namespace Facebook.Views
{
    public interface IFlipTileUserControl : Facebook.Notification.IDataContext
    {
        void SetImage(BitmapImage image);
        void SetProfileImage(BitmapImage image);
        void SetTextStyle(string textStyleKey);
    }
}
