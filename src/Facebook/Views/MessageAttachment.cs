#region

using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// A conversation's photos (?ThreadId, InitialImageUri: the thumbnail tapped): MessageAttachmentViewModel loads the
    /// thread's attached images and starts at the one tapped; save and share the current photo.
    /// </summary>
    public class MessageAttachment : BasePage
    {
        private MessageAttachmentViewModel viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel != null)
            {
                return;
            }

            string threadId, initialImageUri;
            this.NavigationContext.QueryString.TryGetValue("ThreadId", out threadId);
            this.NavigationContext.QueryString.TryGetValue("InitialImageUri", out initialImageUri);
            this.viewModel = new MessageAttachmentViewModel(threadId, initialImageUri, () => FbNavService.Current.GoBack());
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }
    }
}
