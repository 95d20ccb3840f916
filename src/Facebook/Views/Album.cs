#region

using System;
using System.Windows;
using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Tasks;
using Facebook.ViewModels;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// An album's photos (?AlbumId or a tile's id, UserId), or a group's or page's photos (?GroupId, PageId):
    /// AlbumPageVm shows them a page at a time (NextPage for more). AddPhoto uploads the photo chooser's photo to the
    /// album; RemoveAlbum and RemovePhoto delete, a deleted album going back to the page before. PinToStart pins the
    /// album's tile, which shows its photos in turn.
    /// </summary>
    public class Album : BasePage
    {
        private AlbumPageVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel == null)
            {
                this.viewModel = new AlbumPageVm
                {
                    AlbumId = this.Query("AlbumId") ?? this.Query("id"),
                    UserId = this.Query("UserId"),
                    GroupId = this.Query("GroupId"),
                    GroupName = this.Query("GroupName"),
                    PageId = this.Query("PageId"),
                    UsePhotoPaging = true,
                };
                // Group and page photos are found by their tag, as photos of a person are.
                this.viewModel.IsTagAlbum = this.viewModel.GroupId != null || this.viewModel.PageId != null;
            }

            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            if (this.Query("checkExists") == "1")
            {
                this.viewModel.CheckAlbumExistsAndLoad();
            }
            else
            {
                this.viewModel.Load(false);
            }
        }

        /// <summary>The add-photo button: the photo chooser's photo is uploaded to the album.</summary>
        public void AddPhoto(string caption = null)
        {
            var chooser = new CustomPhotoChooserTask { ShowCamera = true };
            chooser.Completed += (sender, result) =>
            {
                if (result.TaskResult == TaskResult.OK)
                {
                    this.viewModel.Publish(new[] { new PictureInfo(result.ChosenPhoto) { Caption = caption } }, this.OnDone);
                }
            };
            FbNavService.Current.ShowTask(chooser);
        }

        /// <summary>The delete-album menu item.</summary>
        public void RemoveAlbum()
        {
            this.viewModel.DeleteAlbum((success, handled) =>
            {
                this.OnDone(success, handled);
                if (success)
                {
                    FbNavService.Current.GoBack(true);
                }
            });
        }

        protected override void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            var link = TileSupportService.AlbumLink(this.viewModel.UserId, this.viewModel.AlbumId);
            if (message.AppBarMenuItem == AppBarMenuItems.PinToStart && !TileSupportService.HasTile(link))
            {
                ShellTile.Create(new Uri(link, UriKind.Relative), new CycleTileData { Title = this.viewModel.Album.Name, SmallBackgroundImage = new Uri("/Assets/Icons/Photo/AlbumTile.png", UriKind.Relative) }, true);
            }
        }

        /// <summary>The delete context-menu item of the photo at this place in the list.</summary>
        public void RemovePhoto(int index)
        {
            this.viewModel.DeletePhoto(this.viewModel.Photos[index], this.OnDone);
        }

        private void OnDone(bool success, bool errorHandled)
        {
            if (!success && !errorHandled)
            {
                MessageBox.Show(StringLibrary.MessageUnknownError);
            }
        }

        private string Query(string key)
        {
            string value;
            return this.NavigationContext.QueryString.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }
    }
}
