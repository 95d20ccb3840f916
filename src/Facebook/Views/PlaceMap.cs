#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Tasks;
using Microsoft.Phone.Tasks;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// The map of the place PlaceDetail shows (the same PlaceDetailVm): its map image, and Directions to the place.
    /// </summary>
    public class PlaceMap : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var viewModel = ViewModelLocator.PlaceDetailViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.LoadMapData(800, 480);
        }

        /// <summary>The directions button: the phone's directions from where it is to the place.</summary>
        public void Directions()
        {
            var place = ViewModelLocator.PlaceDetailViewModel.MapItem;
            FbNavService.Current.ShowTask(new CustomBingMapsDirectionsLauncherTask { End = new LabeledMapLocation { Label = place.Name, Location = place.Coordinates } });
        }
    }
}
