namespace Facebook.Notification.Controls
{
    public partial class FlipTileUserControl : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;

        internal System.Windows.Controls.Grid Front;

        internal System.Windows.Controls.Image CoverPhotoImage;

        internal System.Windows.Controls.StackPanel EventTileText;

        internal System.Windows.Controls.Grid Back;

        internal System.Windows.Controls.Image ProfilePhotoImage;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Facebook;component/Notification/Controls/FlipTileUserControl.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Front = ((System.Windows.Controls.Grid)(this.FindName("Front")));
            this.CoverPhotoImage = ((System.Windows.Controls.Image)(this.FindName("CoverPhotoImage")));
            this.EventTileText = ((System.Windows.Controls.StackPanel)(this.FindName("EventTileText")));
            this.Back = ((System.Windows.Controls.Grid)(this.FindName("Back")));
            this.ProfilePhotoImage = ((System.Windows.Controls.Image)(this.FindName("ProfilePhotoImage")));
        }
    }
}
