#region

using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;
using Facebook.Localization;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// The jewels (?id=1 friend requests, 2 messages, 3 notifications; isRefresh): the list's view model loads
    /// (RequestsPageVm, MessagePageVm, the header's NotificationListVm) and the jewel is marked seen through UserVm
    /// (notifications once the list has been read), which reloads the jewel counts.
    /// </summary>
    public class Jewels : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.CurrentViewModel != null)
            {
                return;
            }

            string value;
            bool isRefresh;
            bool.TryParse(this.NavigationContext.QueryString.TryGetValue("isRefresh", out value) ? value : null, out isRefresh);
            var userVm = ViewModelLocator.CurrentUserViewModel;
            this.NavigationContext.QueryString.TryGetValue("id", out value);
            switch (value)
            {
                case "1":
                    var requests = new RequestsPageVm();
                    this.Show(requests);
                    requests.Load(isRefresh);
                    userVm.MarkFriendRequestsAsSeen();
                    break;
                case "2":
                    var messages = new MessagePageVm();
                    this.Show(messages);
                    messages.Load(isRefresh);
                    userVm.MarkMessagesAsSeen();
                    break;
                default:
                    var notifications = ServiceLocator.HeaderService.Notifications;
                    this.Show(notifications);
                    notifications.Load(isRefresh, userVm.MarkNotificationsAsRead);
                    break;
            }
        }

        /// <summary>A tap on a notification: it is marked read.</summary>
        public void TapNotification(string notificationId)
        {
            var notifications = (NotificationListVm)this.CurrentViewModel;
            notifications.MarkAsRead(notifications.Notifications.FirstOrDefault(n => n.Id == notificationId));
        }

        /// <summary>The confirm button of a friend request.</summary>
        public void Accept(string userId)
        {
            ((RequestsPageVm)this.CurrentViewModel).AcceptRequest(userId, this.OnRequestAnswered);
        }

        /// <summary>The ignore button of a friend request.</summary>
        public void Ignore(string userId)
        {
            ((RequestsPageVm)this.CurrentViewModel).IgnoreRequest(userId, this.OnRequestAnswered);
        }

        private void Show(LoadableViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
        }

        private void OnRequestAnswered(bool success, bool errorHandled)
        {
            if (!success && !errorHandled)
            {
                MessageBox.Show(StringLibrary.MessageUnknownError);
            }
        }
    }
}
