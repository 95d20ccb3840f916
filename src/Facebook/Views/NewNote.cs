/*
 * Creates a note from the subject and message passed to Save and goes back once it succeeds. A
 * failure leaves the page open with no message.
 */
#region

using System.Windows.Navigation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>A new note: Save creates it through NewNoteVm and goes back to the notes.</summary>
    public class NewNote : BasePage
    {
        /// <summary>
        /// Created with the page, so the same view model survives returning to it.
        /// </summary>
        private readonly NewNoteVm viewModel = new NewNoteVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = this.viewModel;
        }

        public void Save(string subject, string message)
        {
            this.viewModel.CreateNewNote(subject, message, (success, handled) =>
            {
                if (success)
                {
                    FbNavService.Current.GoBack();
                }
            });
        }
    }
}
