/*
 * Shows the FriendsViewModel of the ProfileVm that ViewModelLocator returns for the query's id,
 * bound and loaded. The query must contain an id.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Profile
{
    /// <summary>A person's friends: the profile's FriendsVm.</summary>
    public class Friends : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetProfileViewModel(this.NavigationContext.QueryString["id"]).FriendsViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
