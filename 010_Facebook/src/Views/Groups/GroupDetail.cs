#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views.Groups
{
    /// <summary>A group: GroupVm with the group's feed; its DetailsVm holds the members.</summary>
    public class GroupDetail : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetGroupViewModel(this.NavigationContext.QueryString["id"]);
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
