/*
 * Edits an existing album or creates a new one, depending on whether an id came in the query.
 * OnNavigatedTo fills the view model from the query once. Save chooses between create and update
 * by whether AlbumId is empty. A new album is opened at its page, while an update goes back. Any
 * failure the view model did not handle shows a generic error.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Navigation;
using Facebook.Common;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Transitions;
using Facebook.Common.UI.Views;
using Facebook.Localization;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// A new album, or an album edited (?id, name, description, placename): NewAlbumVm holds the name, description
    /// and place typed. Save creates the album and opens it, or saves the edit and goes back.
    /// </summary>
    public class NewAlbum : BasePage
    {
        private NewAlbumVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Built only on the first arrival, so coming back to the page keeps what was typed
            // instead of resetting it from the query.
            if (this.viewModel == null)
            {
                this.viewModel = ViewModelLocator.GetNewAlbumViewModel();
                var id = this.Query("id");
                if (id != null)
                {
                    this.viewModel.IsExistingAlbum = true;
                    this.viewModel.AlbumId = id;
                    // Missing or empty query values become empty strings, so the text fields never
                    // bind to null.
                    this.viewModel.Name = this.Query("name") ?? string.Empty;
                    this.viewModel.Description = this.Query("description") ?? string.Empty;
                    this.viewModel.PlaceName = this.Query("placename") ?? string.Empty;
                }
            }

            this.DataContext = this.viewModel;
        }

        /// <summary>The save button.</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(this.viewModel.AlbumId))
            {
                this.viewModel.CreateNewAlbum(this.viewModel.Name, this.viewModel.Description, this.viewModel.PlaceName, (success, handled, albumId) =>
                {
                    if (success)
                    {
                        // The page format receives the new album id as argument 0 and the
                        // signed-in user id as argument 1.
                        var album = string.Format(CultureInfo.InvariantCulture, Constants.Pages.Album, albumId, this.viewModel.LoggedInUserId);
                        FbNavService.Current.Navigate(new Uri(album, UriKind.Relative), new TurnstileTransition());
                    }
                    else if (!handled)
                    {
                        MessageBox.Show(StringLibrary.MessageUnknownError);
                    }
                });
            }
            else
            {
                this.viewModel.UpdateAlbum(this.viewModel.AlbumId, this.viewModel.Name, this.viewModel.Description, this.viewModel.PlaceName, (success, handled) =>
                {
                    if (success)
                    {
                        FbNavService.Current.GoBack(true);
                    }
                    else if (!handled)
                    {
                        MessageBox.Show(StringLibrary.MessageUnknownError);
                    }
                });
            }
        }

        private string Query(string key)
        {
            string value;
            // An empty value counts as absent, so a query of id= with nothing after it means a new
            // album.
            return this.NavigationContext.QueryString.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }
    }
}
