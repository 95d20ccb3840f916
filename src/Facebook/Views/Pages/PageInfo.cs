#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Pages
{
    /// <summary>A page's details: the page view model's PageInfoVm (fans, friends who like it, talking about).</summary>
    public class PageInfo : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetPageViewModel(this.NavigationContext.QueryString["id"]).InfoVm;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
