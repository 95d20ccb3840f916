/*
 * Lists the people a person follows through the ProfileVm's SubscriptionsViewModel for the query's
 * id, the same property the Subscribers page binds. The id must be present in the query.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Profile
{
    /// <summary>The people a person follows: the profile's SubscriptionsVm.</summary>
    public class Subscriptions : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetProfileViewModel(this.NavigationContext.QueryString["id"]).SubscriptionsViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
