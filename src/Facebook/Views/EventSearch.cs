/*
 * Binds the page to one event search view model that is kept for the page's lifetime.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>Event search: EventSearchVm finds events by name for its Query.</summary>
    public class EventSearch : BasePage
    {
        /// <summary>
        /// Created with the page, so returning to it keeps the same search state.
        /// </summary>
        private readonly EventSearchVm viewModel = new EventSearchVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
        }
    }
}
