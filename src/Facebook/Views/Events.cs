#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>The signed-in user's upcoming events: EventListVm, grouped today, tomorrow, this month and later.</summary>
    public class Events : BasePage
    {
        private readonly EventListVm viewModel = new EventListVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }
    }
}
