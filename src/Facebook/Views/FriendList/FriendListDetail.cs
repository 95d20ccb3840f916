#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.FriendList
{
    /// <summary>One of the user's friend lists from Home: FriendListVm with its details, its members and their posts.</summary>
    public class FriendListDetail : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetFriendListViewModel(this.NavigationContext.QueryString["id"]);
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
