/*
 * Binds a PageSearchVm, created once with the page, as both data context and current view model.
 * Navigation starts no Load call; the search runs from its Query.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>Page search: PageSearchVm finds pages by name for its Query.</summary>
    public class PageSearch : BasePage
    {
        private readonly PageSearchVm viewModel = new PageSearchVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
        }
    }
}
