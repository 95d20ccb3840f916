#region

using System;
using System.ComponentModel;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Transitions;
using Facebook.ViewModels;

#endregion

namespace Facebook.Common.UI.Views
{
    /// <summary>
    /// The login page: LoginVm signs in with the typed email and password and shows the LoginState;
    /// a successful sign-in opens the home page.
    /// </summary>
    public class Login : BasePage
    {
        private readonly LoginVm viewModel = new LoginVm();

        public Login()
        {
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LoginStatus" && this.viewModel.LoginStatus == LoginState.Success)
            {
                this.Dispatcher.BeginInvoke(() => FbNavService.Current.Navigate(new Uri("/Views/Home.xaml?clearBackStack", UriKind.Relative), new TurnstileTransition()));
            }
        }
    }
}
