/*
 * Shows a group chosen by the id query value and pins its tile to Start on request. The view model
 * comes from ViewModelLocator by id. The pin handler reads it back from DataContext, so it relies
 * on OnNavigatedTo having run first.
 */
#region

using System;
using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;
using Facebook.Services;
using Facebook.ViewModels;
using Microsoft.Phone.Shell;

#endregion

namespace Facebook.Views.Groups
{
    /// <summary>A group: GroupVm with the group's feed; its DetailsVm holds the members. PinToStart pins the group's tile.</summary>
    public class GroupDetail : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The id key is indexed directly, so a navigation without it throws
            // KeyNotFoundException.
            var viewModel = ViewModelLocator.GetGroupViewModel(this.NavigationContext.QueryString["id"]);
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }

        protected override async void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            var viewModel = (GroupVm)this.DataContext;
            var link = TileSupportService.GroupLink(viewModel.GroupId);
            if (message.AppBarMenuItem == AppBarMenuItems.PinToStart && !TileSupportService.HasTile(link))
            {
                // A group without a cover picture passes a null image source to the tile update.
                var cover = viewModel.GroupInfo.CoverPicture;
                var tile = await TileSupportService.UpdateGroupDetails(viewModel.LoggedInUserId, viewModel.GroupId, viewModel.GroupInfo.Name, null, cover == null ? null : cover.Source, link, null);
                ShellTile.Create(new Uri(link, UriKind.Relative), TileSupportService.FlipTileAdapter(tile), true);
            }
        }
    }
}
