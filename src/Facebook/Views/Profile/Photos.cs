#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views.Profile
{
    /// <summary>A person's albums and the photos they are tagged in: the profile's UserPhotosVm.</summary>
    public class Photos : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.GetProfileViewModel(this.NavigationContext.QueryString["id"]).UserPhotosViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
