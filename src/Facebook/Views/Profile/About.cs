/*
 * Shows a person's about details. The ProfileVm that ViewModelLocator returns for the query's id
 * is bound and loaded. The id is required, because the indexer throws without it.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Profile
{
    /// <summary>A person's about and contact details: the profile's ProfileVm.</summary>
    public class About : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetProfileViewModel(this.NavigationContext.QueryString["id"]);
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
