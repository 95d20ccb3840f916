#region

using System.Windows;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Localization;
using Facebook.Services;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// The photo viewer (?PhotoId, AlbumId, IsTagAlbum, UserId, GroupId, PageId, ExistingPhotoUri, ShowMostRecentPhoto):
    /// PhotoPageViewModel loads the photo, then the rest of its album to step through (CurrentPosition), with the
    /// caption, tags, comments and likes. TagFriend tags a friend; the menu deletes the photo, makes it the profile
    /// picture, saves it to the phone or shares it, or loads its details again (Refresh).
    /// </summary>
    public class Photo : BasePage
    {
        private PhotoPageViewModel viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel != null)
            {
                return;
            }

            this.viewModel = ViewModelLocator.GetPhotoPageViewModel(new PhotoService(), new AlbumService());
            this.viewModel.UserId = this.Query("UserId");
            this.viewModel.GroupId = this.Query("GroupId");
            this.viewModel.PageId = this.Query("PageId");
            this.viewModel.GoBack += (sender, args) => FbNavService.Current.GoBack(true);
            this.viewModel.PhotoLoadedChanged += this.OnPhotoLoadedChanged;
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;

            var photoId = this.Query("PhotoId") ?? string.Empty;
            this.viewModel.LoadAlbumWithPhotoId(true, this.Query("AlbumId"), photoId, null, this.Flag("IsTagAlbum"), !photoId.Contains("_"), this.Query("ExistingPhotoUri"), this.Flag("ShowMostRecentPhoto"));
        }

        /// <summary>The friend picker's choice: the friend is tagged at (x, y), in percent of the photo.</summary>
        public void TagFriend(string userId, double x = 50, double y = 50)
        {
            this.viewModel.TagPhotoWithUserId(userId, x, y, (success, handled) =>
            {
                this.OnDone(success, handled);
                if (success)
                {
                    this.viewModel.ReloadPhotoInformation();
                }
            });
        }

        protected override void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            switch (message.AppBarMenuItem)
            {
                case AppBarMenuItems.DeletePhoto:
                    this.viewModel.DeleteCurrentPhoto();
                    break;
                case AppBarMenuItems.MakeProfilePicture:
                    var photo = this.viewModel.SelectedPhotoInformation.CurrentPhoto;
                    this.viewModel.MakeProfilePicture(photo.FqlSrcWidth, photo.FqlSrcHeight, 0, 0, this.OnDone);
                    break;
                case AppBarMenuItems.SavePhoto:
                    this.viewModel.SaveCurrentPhoto();
                    break;
                case AppBarMenuItems.SharePhoto:
                    this.viewModel.ShareCurrentPhoto();
                    break;
                case AppBarMenuItems.Refresh:
                    var current = this.viewModel.Photos[this.viewModel.CurrentPosition];
                    this.viewModel.LoadPhotoInformation(true, current.PhotoId, this.viewModel.LoggedInUserId, true, true);
                    break;
            }
        }

        /// <summary>The rest of the album has come: the opened photo is shown again; a photo's details have come: its comments and likes load.</summary>
        private void OnPhotoLoadedChanged(object sender, PhotoChangedEventArgs e)
        {
            if (e.WholeAlbumLoaded)
            {
                this.viewModel.ShowStartingPhoto();
            }
            else
            {
                this.viewModel.LoadCommentsAndLikesInformation(false);
            }
        }

        private void OnDone(bool success, bool errorHandled)
        {
            if (!success && !errorHandled)
            {
                MessageBox.Show(StringLibrary.MessageUnknownError);
            }
        }

        private bool Flag(string key)
        {
            bool value;
            return bool.TryParse(this.Query(key), out value) && value;
        }

        private string Query(string key)
        {
            string value;
            return this.NavigationContext.QueryString.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }
    }
}
