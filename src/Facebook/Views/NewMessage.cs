#region

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Models;
using Facebook.Tasks;
using Facebook.ViewModels;
using Microsoft.Phone.Tasks;

#endregion

namespace Facebook.Views
{
    /// <summary>A new message: NewMessageVm sends the text and photos to the friends picked (CreateNewMessage).</summary>
    public class NewMessage : BasePage
    {
        private readonly NewMessageVm viewModel = new NewMessageVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = this.viewModel;
        }

        /// <summary>The friend picker's choice: a recipient.</summary>
        public void AddRecipient(string userId)
        {
            this.viewModel.Recipients = this.viewModel.Recipients.Concat(new[] { userId }).ToList();
        }

        /// <summary>The attach button: the photo chooser's photo joins the selected pictures.</summary>
        public void AddPhoto()
        {
            var chooser = new CustomPhotoChooserTask { ShowCamera = true };
            chooser.Completed += (sender, result) =>
            {
                if (result.TaskResult == TaskResult.OK)
                {
                    this.viewModel.AddSelectedPictures(new ObservableCollection<PictureInfo>(this.viewModel.SelectedPictures.Concat(new[] { new PictureInfo(result.ChosenPhoto) })));
                }
            };
            FbNavService.Current.ShowTask(chooser);
        }
    }
}
