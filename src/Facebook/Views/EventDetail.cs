#region

using System;
using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.Services;
using Facebook.ViewModels;
using Microsoft.Phone.Shell;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// An event: EventDetailVm with its guests by answer and its wall; RsvpAttending, RsvpMaybe and RsvpDeclined answer
    /// the invitation. The Invited button opens the guest list (EventInviteesVm), a page of members at a time. PinToStart
    /// pins the event's tile.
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

        protected override async void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            var link = TileSupportService.EventLink(this.viewModel.EventId);
            if (message.AppBarMenuItem == AppBarMenuItems.PinToStart && !TileSupportService.HasTile(link))
            {
                var tile = await TileSupportService.UpdateEventDetails(this.viewModel.LoggedInUserId, this.viewModel.Event, null, null, link, null);
                ShellTile.Create(new Uri(link, UriKind.Relative), TileSupportService.FlipTileAdapter(tile), true);
            }
        }
    }
}
