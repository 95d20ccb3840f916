#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Tasks;
using Facebook.ViewModels;
using Microsoft.Phone.Tasks;
using Windows.Storage;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// The composer (?FeedType, FeedUserId, PostText, Mode=share): NewPostVm posts the text with the tagged friends,
    /// the place, the chosen privacy and the photos or video added. A share from another app fills in its text and
    /// files. A post made goes back to the page before; a refused one stays with a message.
    /// </summary>
    public class NewPost : BasePage
    {
        private readonly List<User> friends = new List<User>();
        private NewPostVm viewModel;
        private Place place;

        /// <summary>The text box.</summary>
        public string Text { get; set; }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel != null)
            {
                return;
            }

            FeedType feedType;
            Enum.TryParse(this.Query("FeedType"), out feedType);
            this.viewModel = new NewPostVm(this.Query("FeedUserId") ?? AuthenticationService.Instance.AppSettings.CurrentUserId, feedType);
            this.Text = this.Query("PostText");
            if (this.Query("Mode") == "share")
            {
                var mapper = (FacebookUriMapper)App.RootFrame.UriMapper;
                this.AddShared(new ShareService(mapper.ShareTargetActivatedEventArgs));
                mapper.ShareTargetActivatedEventArgs = null;
            }

            this.DataContext = this.viewModel;
        }

        /// <summary>The friend picker's choice: a friend tagged in the post.</summary>
        public void TagFriend(string userId)
        {
            this.friends.Add(FriendsService.Current.Friends.FirstOrDefault(f => f.UserId == userId) ?? new User { UserId = userId });
        }

        /// <summary>The place picker's choice.</summary>
        public void SetPlace(string placeId)
        {
            this.place = new Place { Id = placeId };
        }

        /// <summary>The privacy picker's choice, by value (EVERYONE, ALL_FRIENDS, CUSTOM) or description.</summary>
        public void ChoosePrivacy(string privacy)
        {
            var settings = this.viewModel.PrivacyVm.GroupedPrivacySettings.SelectMany(g => g).ToList();
            this.viewModel.PrivacyVm.SelectedPrivacy = settings.FirstOrDefault(p => p.Value == privacy)
                ?? settings.FirstOrDefault(p => string.Equals(p.Description, privacy, StringComparison.OrdinalIgnoreCase))
                ?? this.viewModel.PrivacyVm.SelectedPrivacy;
        }

        /// <summary>The add-photo button: the photo chooser's photo is added to the post.</summary>
        public void AddPhoto()
        {
            var chooser = new CustomPhotoChooserTask { ShowCamera = true };
            chooser.Completed += (sender, result) =>
            {
                if (result.TaskResult == TaskResult.OK)
                {
                    this.viewModel.AddSelectedPicture(new PictureInfo(result.ChosenPhoto));
                }
            };
            FbNavService.Current.ShowTask(chooser);
        }

        /// <summary>The video picker's choice (a file on the phone).</summary>
        public async void AddVideo(string path)
        {
            this.viewModel.SelectedVideo = await StorageFile.GetFileFromPathAsync(path);
        }

        /// <summary>The post button: sends the text typed (or given).</summary>
        public void Send(string message = null)
        {
            this.viewModel.Post(message ?? this.Text ?? string.Empty, this.friends, this.place, this.OnPosted);
        }

        private async void AddShared(ShareService share)
        {
            await System.Threading.Tasks.Task.Yield();
            this.Text = share.SharedText;
            foreach (var picture in share.SharedPictureStorageFiles)
            {
                this.viewModel.AddSelectedPicture(new PictureInfo(picture));
            }

            this.viewModel.SelectedVideo = share.SharedVideoStorageFiles.FirstOrDefault();
        }

        private void OnPosted(bool success, bool errorHandled)
        {
            if (success)
            {
                FbNavService.Current.GoBack(true);
            }
            else if (!errorHandled)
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
