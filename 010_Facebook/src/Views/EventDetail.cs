#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// An event: EventDetailVm with its guests by answer and its wall; RsvpAttending, RsvpMaybe and RsvpDeclined answer
    /// the invitation. The Invited button opens the guest list (EventInviteesVm), a page of members at a time.
    /// </summary>
    public class EventDetail : BasePage
    {
        private EventDetailVm viewModel;

        public EventInviteesVm Invitees { get; private set; }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var id = this.NavigationContext.QueryString["id"];
            if (this.viewModel == null || this.viewModel.EventId != id)
            {
                this.viewModel = new EventDetailVm { EventId = id };
            }

            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }

        /// <summary>The Invited button: the guest list of the event.</summary>
        public void ShowInvitees()
        {
            this.Invitees = new EventInviteesVm { EventId = this.viewModel.EventId };
            this.Invitees.Load(false);
        }
    }
}
