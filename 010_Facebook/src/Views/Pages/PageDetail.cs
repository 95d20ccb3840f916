#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Pages
{
    /// <summary>A page: PageVm with its timeline; AddPage likes the page and RemovePage unlikes it.</summary>
    public class PageDetail : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetPageViewModel(this.NavigationContext.QueryString["id"]);
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
