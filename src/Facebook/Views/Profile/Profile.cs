/*
 * Shows a person's profile through the ProfileVm that ViewModelLocator returns for the id, which
 * defaults to the signed-in user when the query has none. The view model is kept in a field so the
 * app-bar handler can reach it. Refresh reloads with true, and Poke and Unfriend pass null to the
 * view model.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Services;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views.Profile
{
    /// <summary>
    /// A person's profile (the signed-in user's own without an id): ProfileVm with its timeline; the
    /// Refresh, Poke and Unfriend menu items go to the view model.
    /// </summary>
    public class Profile : BasePage
    {
        /// <summary>
        /// Set on each navigation; the menu handler expects it to be set before any menu event.
        /// </summary>
        private ProfileVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string id;
            if (!this.NavigationContext.QueryString.TryGetValue("id", out id))
            {
                id = AuthenticationService.Instance.AppSettings.CurrentUserId;
            }

            this.viewModel = ViewModelLocator.GetProfileViewModel(id);
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }

        /// <summary>
        /// Menu items other than these three are ignored.
        /// </summary>
        protected override void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            switch (message.AppBarMenuItem)
            {
                case AppBarMenuItems.Refresh:
                    this.viewModel.Load(true);
                    break;
                case AppBarMenuItems.Poke:
                    this.viewModel.Poke(null);
                    break;
                case AppBarMenuItems.Unfriend:
                    this.viewModel.UnfriendUser(null);
                    break;
            }
        }
    }
}
