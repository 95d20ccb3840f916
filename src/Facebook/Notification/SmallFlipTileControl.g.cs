namespace Facebook.Notification
{
    public partial class SmallFlipTileControl : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;

        internal System.Windows.Controls.TextBlock DayOfWeekText;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Facebook;component/Notification/SmallFlipTileControl.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.DayOfWeekText = ((System.Windows.Controls.TextBlock)(this.FindName("DayOfWeekText")));
        }
    }
}
