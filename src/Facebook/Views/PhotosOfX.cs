/*
 * Lists the photos a person is tagged in, through an AlbumPageVm set to tag-album mode with photo
 * paging. The view model is built on the first navigation only and reused after that, but it is
 * loaded on every navigation.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>The photos a person is tagged in (?UserId, UserName; none for the signed-in user): AlbumPageVm, a page at a time.</summary>
    public class PhotosOfX : BasePage
    {
        private AlbumPageVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel == null)
            {
                string userId;
                // An absent or empty UserId falls back to the signed-in user's id.
                this.viewModel = new AlbumPageVm
                {
                    UserId = this.NavigationContext.QueryString.TryGetValue("UserId", out userId) && userId.Length > 0 ? userId : AuthenticationService.Instance.AppSettings.CurrentUserId,
                    IsTagAlbum = true,
                    UsePhotoPaging = true,
                };
            }

            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }
    }
}
