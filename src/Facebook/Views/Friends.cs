#region

using System.Windows.Navigation;
using Facebook.Common.UI;
using Facebook.Common.UI.Views;
using Facebook.ViewModels;

#endregion

namespace Facebook.Views
{
    /// <summary>
    /// The signed-in user's friends: FriendsService (by name, by online status, recent friends); the
    /// birthdays pivot (selectedPivot=1) shows BirthdayListVm.
    /// </summary>
    public class Friends : BasePage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string pivot;
            this.NavigationContext.QueryString.TryGetValue("selectedPivot", out pivot);
            LoadableViewModel viewModel = pivot == "1" ? (LoadableViewModel)new BirthdayListVm() : ViewModelLocator.FriendsViewModel;
            this.DataContext = viewModel;
            this.CurrentViewModel = viewModel;
            viewModel.Load(false);
        }
    }
}
