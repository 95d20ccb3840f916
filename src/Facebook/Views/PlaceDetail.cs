#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// A place (id=): ViewModelLocator's PlaceDetailVm with the place, who is here now and its feed; flag and check in
    /// (PlaceCheckIn.xaml) go through the same view model.
    /// </summary>
    public class PlaceDetail : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.PlaceDetailViewModel;
            string id;
            if (this.NavigationContext.QueryString.TryGetValue("id", out id))
            {
                viewModel.PlaceId = id;
            }

            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
