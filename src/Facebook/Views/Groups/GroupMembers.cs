#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Groups
{
    /// <summary>A group's members: the group view model's GroupDetailsVm; LoadMoreMembers fetches the next ones.</summary>
    public class GroupMembers : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetGroupViewModel(this.NavigationContext.QueryString["id"]).DetailsVm;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
