#region

using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>The signed-in user's notes: NotesPageVm, a page of 25 at a time (NextPage for more).</summary>
    public class Notes : BasePage
    {
        private readonly NotesPageVm viewModel = new NotesPageVm();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.DataContext = this.viewModel;
            this.CurrentViewModel = this.viewModel;
            this.viewModel.Load(false);
        }
    }
}
