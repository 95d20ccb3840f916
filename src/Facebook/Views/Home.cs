/*
 * Shows the signed-in user's news feed. Anyone not signed in, or choosing logout, is sent to the
 * login page, whose URI asks for the back stack to be cleared.
 */
#region

using System;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Transitions;
using Facebook.Common.UI.Views;
using Facebook.Services;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// The home page: the signed-in user's news feed. A signed-out user is sent to the login page.
    /// </summary>
    public class Home : BasePage
    {
        public const string LoginPageUri = "/Facebook.Common.UI;component/Views/Login.xaml?clearBackStack";

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (!this.HasUserLoggedIn)
            {
                // The redirect is queued on the dispatcher instead of running inside
                // OnNavigatedTo. The return then skips binding and loading the feed view model.
                this.Dispatcher.BeginInvoke(() => FbNavService.Current.Navigate(new Uri(LoginPageUri, UriKind.Relative), new TurnstileTransition()));
                return;
            }

            var viewModel = ViewModelLocator.HomePageViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }

        protected override void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            if (message.AppBarMenuItem == AppBarMenuItems.Logout)
            {
                // Logout runs before the navigation, so the login page opens with the current
                // session already ended.
                FacebookData.Current.Logout();
                FbNavService.Current.Navigate(new Uri(LoginPageUri, UriKind.Relative), new TurnstileTransition());
            }
        }
    }
}
