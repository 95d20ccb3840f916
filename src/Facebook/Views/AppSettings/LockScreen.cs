#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.Services;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views.AppSettings
{
    /// <summary>
    /// The lock screen settings page: the photo source, the albums, full screen or collage, the lock screen button and the save button.
    /// </summary>
    public class LockScreen : BasePage
    {
        private LockScreenComposerVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.viewModel = new LockScreenComposerVm();
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }

        protected override async void OnAppBarEventReceived(object sender, AppBarEvent message)
        {
            if (message.AppBarButton == AppBarButtons.Save)
            {
                await this.viewModel.Save();
            }
        }
    }
}
