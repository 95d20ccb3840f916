#region

using System.Linq;
using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views.AppSettings
{
    /// <summary>
    /// The push notification settings page: the push option picker, the alert switches and the save button.
    /// </summary>
    public class Notifications : BasePage
    {
        private NotificationSettingsVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.viewModel = new NotificationSettingsVm();
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }

        /// <summary>The push option picker's selection changed.</summary>
        public void ChooseOption(PushNotificationStates option)
        {
            this.viewModel.SelectedNotificationOption = this.viewModel.NotificationOptions.First(o => o.Key == option);
        }

        protected override void OnAppBarEventReceived(object sender, AppBarEvent message)
        {
            if (message.AppBarButton == AppBarButtons.Save)
            {
                this.viewModel.CommitChanges(true);
            }
        }
    }
}
