/*
 * Checks in at a place held by the shared PlaceDetailVm from ViewModelLocator, the same instance
 * the other place pages use. The place loads only when the id differs from the current one or no
 * place is loaded yet. PostCheckin first checks in, then uploads any chosen photos against the new
 * check-in id. It navigates back only when both steps succeed.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Models;
using Facebook.Tasks;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// Check in at the place of PlaceDetailVm (id= when opened on its own): AddPhoto picks photos, PostCheckin checks in
    /// with the message (only when the place is within check-in distance), then uploads the photos to the check-in and
    /// goes back.
    /// </summary>
    public class PlaceCheckIn : BasePage
    {
        private PlaceDetailVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.viewModel = ViewModelLocator.PlaceDetailViewModel;
            // Only a new visit starts with an empty preview list; returning to the page keeps the
            // photos already picked.
            if (e.NavigationMode == NavigationMode.New)
            {
                this.viewModel.ClearPreviewImages();
            }

            string id;
            // Example: with id=5 while the view model already holds place 5, nothing reloads; with
            // id=7, PlaceId is set and the place loads. Without an id, nothing changes.
            if (this.NavigationContext.QueryString.TryGetValue("id", out id) && (id != this.viewModel.PlaceId || this.viewModel.Place == null))
            {
                this.viewModel.PlaceId = id;
                this.viewModel.Load(false);
            }

            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
        }

        public void AddPhoto()
        {
            var task = new CustomPhotoChooserTask();
            task.Completed += (sender, result) =>
            {
                if (result.TaskResult == Microsoft.Phone.Tasks.TaskResult.OK && result.ChosenPhoto != null)
                {
                    // The list is rebuilt as the existing previews plus the new photo and handed
                    // back whole, so earlier picks are kept.
                    this.viewModel.AddSelectedPictures(new ObservableCollection<PictureInfo>(this.viewModel.PreviewImages.Concat(new[] { new PictureInfo(result.ChosenPhoto) })));
                }
            };
            FbNavService.Current.ShowTask(task);
        }

        public void PostCheckin(string message)
        {
            // Returns with no message to the user when CheckinEnabled is false.
            if (!this.viewModel.CheckinEnabled)
            {
                return;
            }

            this.viewModel.Checkin(message, (success, handled) =>
            {
                if (!success)
                {
                    // A failed check-in leaves the page open, and nothing is uploaded.
                    return;
                }

                if (this.viewModel.PreviewImages.Any())
                {
                    this.viewModel.UploadPhotos(this.viewModel.CheckIn.CheckinId, message, (uploaded, h) =>
                    {
                        if (uploaded)
                        {
                            FbNavService.Current.GoBack();
                        }
                    });
                }
                else
                {
                    FbNavService.Current.GoBack();
                }
            });
        }
    }
}
