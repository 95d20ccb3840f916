/*
 * Shows one note. The id from the query string goes into a NoteDetailPageVm created with the page.
 * That view model becomes the binding context and current view model, and then Load(false) is
 * called.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>A note (id=): NoteDetailPageVm with its title and content.</summary>
    public class NoteDetail : BasePage
    {
        private readonly NoteDetailPageVm viewModel = new NoteDetailPageVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string id;
            // Without an id, NoteId is left as it was.
            if (this.NavigationContext.QueryString.TryGetValue("id", out id))
            {
                this.viewModel.NoteId = id;
            }

            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }
    }
}
