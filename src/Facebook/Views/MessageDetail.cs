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
    /// <summary>
    /// A conversation (?ThreadId, or ?UserId for a friend without one yet): ThreadDetailVm loads the thread's
    /// messages and actions; reply (PublishReply) or first message (Post) with text and photos, add people,
    /// archive, delete and leave (Unsubscribe) go to the view model.
    /// </summary>
    public class MessageDetail : BasePage
    {
        private ThreadDetailVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel != null)
            {
                return;
            }

            this.viewModel = new ThreadDetailVm { ThreadId = this.Query("ThreadId"), UserId = this.Query("UserId") };
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }

        /// <summary>The friend picker's choice of people to add (user ids, comma-separated).</summary>
        public void AddPeople(string userIds)
        {
            this.viewModel.AddPeopleToThread(userIds.Split(',').Select(id => new User { UserId = id.Trim() }).ToList());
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

        private string Query(string key)
        {
            string value;
            return this.NavigationContext.QueryString.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }
    }
}
