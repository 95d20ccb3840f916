#region

using System;
using System.Windows;
using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Localization;
using Facebook.Models;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// Shares a post (?id, FeedType, FeedUserId) with SharePostVm: the post shown, a message, the default privacy.
    /// A share made goes back to the page before; a refused one stays with a message.
    /// </summary>
    public class SharePost : BasePage
    {
        private SharePostVm viewModel;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.viewModel != null)
            {
                return;
            }

            var query = this.NavigationContext.QueryString;
            string feedType, feedUserId;
            FeedType type;
            this.viewModel = new SharePostVm(query["id"]);
            if (query.TryGetValue("FeedType", out feedType) && Enum.TryParse(feedType, out type))
            {
                this.viewModel.FeedType = type;
            }

            if (query.TryGetValue("FeedUserId", out feedUserId))
            {
                this.viewModel.UserId = feedUserId;
            }

            this.DataContext = this.viewModel;
        }

        /// <summary>The share button: shares with the message typed (or given).</summary>
        public void Send(string message = null)
        {
            if (message != null)
            {
                this.viewModel.Message = message;
            }

            this.viewModel.Share(error =>
            {
                if (error == null)
                {
                    this.Dispatcher.BeginInvoke(() => FbNavService.Current.GoBack(true));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(() => MessageBox.Show(StringLibrary.MessageUnknownError));
                }
            });
        }
    }
}
