#region

using System;
using System.Collections.Generic;
using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Transitions;
using Facebook.Common.UI.Views;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// Adds a place at the phone's position (name= fills the name the search used): AddPlace creates it through
    /// PlacesSearchVm and opens it; when the server names similar places they are kept in SimilarPlaces and the page stays.
    /// </summary>
    public class NewPlace : BasePage
    {
        private readonly PlacesSearchVm viewModel = new PlacesSearchVm();

        public List<SimilarPlace> SimilarPlaces { get; private set; }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string name;
            if (this.NavigationContext.QueryString.TryGetValue("name", out name))
            {
                this.viewModel.Query = name;
            }

            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
        }

        public void AddPlace(string name, string description, string street, string city)
        {
            var position = LocationService.Current.Location;
            var coordinates = new Coordinates { Latitude = position.Latitude, Longitude = position.Longitude };
            this.viewModel.CreatePlace(name, description, coordinates, new Address { Street = street, City = city }, (success, id, handled, similarPlaces) =>
            {
                this.SimilarPlaces = similarPlaces;
                if (success)
                {
                    FbNavService.Current.Navigate(new Uri("/Views/PlaceDetail.xaml?id=" + id, UriKind.Relative), new TurnstileTransition());
                }
            });
        }
    }
}
