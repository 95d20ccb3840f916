#region

using System.Threading;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Helpers;
using Facebook.Services;
using Facebook.SocialIntergration.Helpers;
using Facebook.ViewModels;
using PhoneVoIPApp.Agents.Services;

#endregion

namespace Facebook.Views.AppSettings
{
    /// <summary>
    /// The People Hub settings page: the integration switch, the sync status and the sync button.
    /// Turning integration on sets the phone's integration up and starts the background sync; the sync button runs the foreground sync.
    /// </summary>
    public class PeopleHub : BasePage
    {
        private PeopleHubSettingsVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.viewModel = ViewModelLocator.GetPeopleHubSettingsViewModel();
            this.DataContext = this.viewModel;
            this.viewModel.CheckBackgroundSyncStatus();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.viewModel.StopCheckBackgroundSyncStatus();
        }

        /// <summary>The integration switch is turned on or off.</summary>
        public async void ToggleIntegration(bool on)
        {
            if (on)
            {
                await SocialIntegrationHelper.SetOSSocialIntergration();
                AppAndUserSettings.UserSettings.SetSocialIntegration(true);
                AppAndUserSettings.UserSettings.FirstIntegrateSync = false;
                AppAndUserSettings.Save();
                this.viewModel.IntergrationChecked();
                BackgroundTaskHelper.StartBackgroundTask();
            }
            else
            {
                await AuthenticationService.ClearSocialIntegration();
                AppAndUserSettings.Save();
                this.viewModel.IntergrationUnchecked();
            }
        }

        /// <summary>The sync button: the foreground sync of calendars, birthdays and contacts.</summary>
        public async void SyncNow()
        {
            if (!this.viewModel.SyncButtonEnabled)
            {
                return;
            }

            this.viewModel.Syncing = true;
            this.viewModel.UpdateUI();
            await new WorkerService().Run(CancellationToken.None);
        }
    }
}
