namespace Facebook.Notification.Controls
{
    public partial class PrimaryFlipTile : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;

        internal System.Windows.Controls.Image CoverPhotoImage;

        internal System.Windows.Controls.Image ProfilePhotoImage;

        internal System.Windows.Controls.Image FrontCoverPhotoImage;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Facebook;component/Notification/Controls/PrimaryFlipTile.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.CoverPhotoImage = ((System.Windows.Controls.Image)(this.FindName("CoverPhotoImage")));
            this.ProfilePhotoImage = ((System.Windows.Controls.Image)(this.FindName("ProfilePhotoImage")));
            this.FrontCoverPhotoImage = ((System.Windows.Controls.Image)(this.FindName("FrontCoverPhotoImage")));
        }
    }
}
