#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// Places: PlacesPageVm with the friends' check-ins, near and far from the phone's position; in check-in mode
    /// (IsCheckInMode=true) or as a place picker (id=) PlacesSearchVm with the places nearby, its Query and map pushpins.
    /// Location is used once the user allows it on the location settings page.
    /// </summary>
    public class Places : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.CurrentViewModel == null)
            {
                string mode;
                if ((this.NavigationContext.QueryString.TryGetValue("IsCheckInMode", out mode) && mode == "true") || this.NavigationContext.QueryString.ContainsKey("id"))
                {
                    var search = new PlacesSearchVm { AllowAddNewPlace = true };
                    search.LoadMapData(173, 480, 800, 480);
                    this.CurrentViewModel = search;
                }
                else
                {
                    this.CurrentViewModel = new PlacesPageVm();
                }
                this.DataContext = this.CurrentViewModel;
            }
            this.CurrentViewModel.Load(false);
        }
    }
}
