/*
 * Shows a page whose id comes from the query string. ViewModelLocator supplies its PageVm, which
 * is bound and loaded. The app-bar handler reads that view model back from DataContext, so
 * OnNavigatedTo must have run before any menu event.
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

namespace Facebook.Views.Pages
{
    /// <summary>A page: PageVm with its timeline; AddPage likes the page and RemovePage unlikes it. PinToStart pins the page's tile.</summary>
    public class PageDetail : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The query-string indexer throws when there is no id, so this page must be opened
            // with one.
            var viewModel = ViewModelLocator.GetPageViewModel(this.NavigationContext.QueryString["id"]);
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }

        protected override async void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
            var viewModel = (PageVm)this.DataContext;
            var link = TileSupportService.PageLink(viewModel.PageId);
            // A pin is made only when no tile exists yet for the page's link, so a second pin does
            // nothing. Any other menu item is ignored here.
            if (message.AppBarMenuItem == AppBarMenuItems.PinToStart && !TileSupportService.HasTile(link))
            {
                var cover = viewModel.Page.CoverPicture;
                // A page without a cover picture passes a null image source to the tile.
                var tile = await TileSupportService.UpdatePageDetails(viewModel.LoggedInUserId, viewModel.PageId, viewModel.Page.Name, cover == null ? null : cover.Source, null, link, null, 0);
                ShellTile.Create(new Uri(link, UriKind.Relative), TileSupportService.FlipTileAdapter(tile), true);
            }
        }
    }
}
