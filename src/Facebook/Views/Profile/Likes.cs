/*
 * Shows the pages a person likes. The PagesViewModel of the ProfileVm returned for the id is bound
 * and loaded.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Profile
{
    /// <summary>The pages a person likes (the signed-in user's without an id): the profile's PageListVm.</summary>
    public class Likes : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string id;
            // Unlike the other profile subpages, a missing id is not an error here: it means the
            // signed-in user.
            if (!this.NavigationContext.QueryString.TryGetValue("id", out id))
            {
                id = AuthenticationService.Instance.AppSettings.CurrentUserId;
            }

            var viewModel = ViewModelLocator.GetProfileViewModel(id).PagesViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
