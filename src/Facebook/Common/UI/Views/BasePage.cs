namespace Facebook.Common.UI.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Navigation;

    using Facebook.Common.UI.Controls;
    using Facebook.Common.UI.Extensions;
    using Facebook.Common.UI.Services;
    using Facebook.Models;
    using Facebook.Services;
    using Facebook.ViewModels;

    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    /// <summary>
    ///     This class provides a baseline page from which all Windows Phone pages should inherit from. 
    /// </summary>
    public class BasePage : PhoneApplicationPage
    {
        #region Constants and Fields

        /// <summary>
        ///     Reset state key for the pivot item
        /// </summary>
        protected const string PivotIndexKey = "PivotIndexKey";

        /// <summary>
        ///     Reset state key for the pivot title
        /// </summary>
        protected const string PivotTitleKey = "PivotTitleKey";

        /// <summary>
        ///     Reset state key for watermarked text box
        /// </summary>
        protected const string WatermarkedTextboxKey = "WatermarkedTextBoxKey";

        /// <summary>
        ///     Static boolean to hold if the navigation system has refreshed the state already.
        /// </summary>
        private static bool hasRestoredState;

        /// <summary>
        ///     Non static boolean to hold if this page has been initialized already.
        /// </summary>
        private bool hasInitialized;

        /// <summary>
        ///     Non static boolean to hold if this page has navigated from already.
        /// </summary>
        private bool hasNavigatedFrom;

        private Pivot pivot;

        private LoadableViewModel currentViewModel;

        /// <summary>
        /// An event that is fired when a user backs out of the app
        /// </summary>
        public static event EventHandler OnBackStackCleared;

        private bool showCentralDataErrorMessage = true;

        #endregion Constants and Fields

        /// <summary>
        /// Initializes a new instance of the BasePage class.
        /// </summary>
        public BasePage()
        {
            OrientationChanged += BasePageOrientationChanged;
        }

        /// <summary>
        /// Gets or Sets UploadableItem
        /// </summary>
        public static IUploadable UploadableItem { get; set; }

        #region Properties

        /// <summary>
        /// Gets or sets AnimationContext
        /// </summary>
        public UIElement AnimationContext { get; set; }

        /// <summary>
        /// Gets or sets ContinuumTextTarget
        /// </summary>
        public TextBlock ContinuumTextTarget { get; set; }

        /// <summary>
        /// Gets or sets CurrentList
        /// </summary>
        public object CurrentList { get; set; }

        /// <summary>
        /// Gets or sets CurrentNavigationMode
        /// </summary>
        public NavigationMode CurrentNavigationMode { get; set; }

        /// <summary>
        /// Gets or sets CurrentPopup
        /// </summary>
        public object CurrentPopup { get; set; }

        /// <summary>
        /// Gets or sets CurrentViewModel
        /// </summary>
        public LoadableViewModel CurrentViewModel
        {
            get
            {
                return this.currentViewModel;
            }

            set
            {
                if (this.currentViewModel != value)
                {
                    if (this.currentViewModel != null)
                    {
                        this.currentViewModel.PropertyChanged -= this.CurrentViewModelOnPropertyChanged;
                    }

                    this.currentViewModel = value;
                    if (value != null)
                    {
                        value.PropertyChanged += this.CurrentViewModelOnPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets Indicator
        /// </summary>
        public NotificationsIndicator Indicator { get; set; }

        /// <summary>
        /// Gets a a bool representing if this page was navigated to from a secondary tile. 
        /// </summary>
        public virtual bool NavigatedFromSecondaryTile
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets an action to call when this page finishes loading from the server.
        /// </summary>
        public Action OnLoadFromWebCompleteAction { get; set; }

        /// <summary>
        /// Gets or sets a bool indicating whether this page has been loaded. 
        /// </summary>
        public bool PageLoaded { get; set; }

        /// <summary>
        /// Gets or sets Pivot
        /// </summary>
        public Pivot Pivot
        {
            get
            {
                return this.pivot;
            }

            set
            {
                if (value != null)
                {
                    pivot = value;
                    foreach (PivotItem item in pivot.Items)
                    {
                        var control = item.Content as FrameworkElement;
                        if (control != null)
                        {
                            control.Visibility = Visibility.Collapsed;
                        }
                    }

                    this.AddRemovePivotHandlers(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets WatermarkedTextBox
        /// </summary>
        public TextBox WatermarkedTextBox { get; set; }

        /// <summary>
        /// Gets a value indicating whether this page has been initialized. 
        /// </summary>
        protected bool HasInitialized
        {
            get
            {
                return this.hasInitialized;
            }
        }

        /// <summary>
        /// Gets a bool indicating if the user has logged in.
        /// </summary>
        protected bool HasUserLoggedIn
        {
            get
            {
                return AuthenticationService.Instance.HasUserLoggedIn;
            }
        }

        /// <summary>
        /// Gets a reference to the main layout control from the service locator. Where MainLayout is <see cref="Facebook.Common.UI.Controls.MainLayout"/>
        /// </summary>
        protected MainLayout MainLayout
        {
            get
            {
                var rootFrame = ServiceLocator.RootFrame;
                return rootFrame.MainLayout;
            }
        }

        /// <summary>
        /// Gets or sets if the central page should show the data load error message.
        /// </summary>
        protected bool ShowCentralDataErrorMessage
        {
            get
            {
                return this.showCentralDataErrorMessage;
            }

            set
            {
                this.showCentralDataErrorMessage = value;
                if (!value && ServiceLocator.RootFrame != null)
                {
                    ServiceLocator.RootFrame.IsDataLoadErrorMessageVisible = false;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initialize not just from a navigation.
        /// </summary>
        /// <param name="navigationMode">The navigation mode.</param>
        /// <param name="isInCenter">Bool inidicating if the content panel is in view port.</param>
        public void Initialize(NavigationMode navigationMode, bool isInCenter)
        {
            if (this.PageLoaded && navigationMode != NavigationMode.Back)
            {
                return;
            }

            this.PageLoaded = true;

            if (!this.hasInitialized || navigationMode != NavigationMode.Back)
            {
                this.Initialize();
            }
            else
            {
                this.InitializeOnBack();
            }

            if (this.MainLayout != null)
            {
                if (this.MainLayout.Drawer != null &&
                    this.MainLayout.Drawer.IsDrawerEnabled &&
                    ViewModelLocator.CurrentUserViewModel.HasSearchInfo)
                {
                    this.MainLayout.SetPosition(Drawer.Position.LeftMenu, false, null, false);
                    if (!string.IsNullOrEmpty(ViewModelLocator.CurrentUserViewModel.LastSearch()))
                    {
                        this.MainLayout.SetSearch(ViewModelLocator.CurrentUserViewModel.LastSearch());
                        this.ApplicationBar = null;
                    }
                    else
                    {
                        this.MainLayout.HideSearch();
                    }
                }
                else
                {
                    this.OnMainLayoutPositionChanged(isInCenter);
                }
            }

            this.hasInitialized = true;
        }

        /// <summary>
        /// Virtual method to respond to a change of the main layout position.
        /// </summary>
        /// <param name="overrideIsContentPanelInViewPort">Bool indicating if the content panel is in view port.</param>
        public virtual void OnMainLayoutPositionChanged(bool overrideIsContentPanelInViewPort)
        {
        }

        /// <summary>
        /// Virtual method to handle the page being refreshed from central.
        /// </summary>
        /// <param name="userId">Id of the current user.</param>
        /// <param name="feedType">Feed Type <see cref="FeedType"/>.</param>
        public virtual void ForceRefresh(string userId, FeedType feedType)
        {
        }

        /// <summary>
        ///     Calls the available actions for a shake.
        /// </summary>
        public void OnShakeDetected()
        {
            this.OnShakeToRefresh();
        }

        /// <summary>
        /// Virtual method to receive restored state. 
        /// </summary>
        /// <param name="state">Phone state.</param>
        public virtual void RestorePageState(IDictionary<string, object> state)
        {
        }

        /// <summary>
        /// Virtual method to save state. 
        /// </summary>
        /// <param name="state">Phone state.</param>
        public virtual void SavePageState(IDictionary<string, object> state)
        {
            if (Pivot != null)
            {
                PhoneApplicationService.Current.State[PivotIndexKey] = Pivot.SelectedIndex;
                var title = Pivot.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
                if (title != null && !string.IsNullOrEmpty(title.Text.Trim()))
                {
                    PhoneApplicationService.Current.State[PivotTitleKey] = title.Text;
                }
            }

            if (WatermarkedTextBox != null)
            {
                PhoneApplicationService.Current.State[WatermarkedTextboxKey] = WatermarkedTextBox.Text;
            }
        }

        /// <summary>
        /// Used to call the orientation update method on the <see cref="MainLayout"/> of the service locator.
        /// </summary>
        /// <param name="orientation">The new orientation of the phone.</param>
        public void UpdateOrientation(PageOrientation orientation)
        {
            if (this.MainLayout != null)
            {
                this.MainLayout.UpdateOrientation(orientation);
            }
        }

        /// <summary>
        /// Virtual method to perform any extra logic when the central data finishes loading.
        /// </summary>
        /// <param name="success">Bool indicating if the load was successfull.</param>
        protected virtual void OnLoadComplete(bool success)
        {
        }

        /// <summary>
        /// Method to execute an action for the UI thread, suppresses exceptions.
        /// </summary>
        /// <param name="action">Action to execute.</param>
        /// <param name="suppressErrors">Bool indicating if errors should be suppressed.</param>
        protected void ExecuteOnUIThread(Action action, bool suppressErrors = true)
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        try
                        {
                            action.Invoke();
                        }
                        catch
                        {
                            if (!suppressErrors)
                            {
                                throw;
                            }
                        }
                    });
        }

        /// <summary>
        /// Method to find a visual child. 
        /// </summary>
        /// <param name="obj">The dependency object to recurse on.</param>
        /// <typeparam name="T">The type of dependency object to search for.</typeparam>
        /// <returns>An object of the type.</returns>
        protected T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }

                T childItem = this.FindVisualChild<T>(child);
                if (childItem != null) return childItem;
            }

            return null;
        }

        /// <summary>
        ///     Method meant to be overriden by a page to handle it's own initialization for a new nav.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Method meant to be overriden by a page to handle it's own initialization from a nav back.
        /// </summary>
        protected virtual void InitializeOnBack()
        {
        }

        /// <summary>
        /// Virtual method to respond to button clicks.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="message">The message for the event.</param>
        protected virtual void OnAppBarEventReceived(object sender, AppBarEvent message)
        {
        }

        /// <summary>
        /// Virtual method to respond to menu item clicks. 
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="message">The message for the event.</param>
        protected virtual void OnAppBarMenuEventReceived(object sender, AppBarMenuEvent message)
        {
        }

        /// <summary>
        ///     Override on the back key press to have closing the search or the drawer take precedence.
        /// </summary>
        /// <param name="e">The on back key press cancel event args.</param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (this.MainLayout != null && this.MainLayout.Drawer != null &&
                this.MainLayout.Drawer.SelectedPosition == Drawer.Position.LeftMenu && this.MainLayout.IsInSearchMode)
            {
                e.Cancel = true;
                this.MainLayout.ExitSearch(false);
            }

            if (this.MainLayout != null && this.MainLayout.Drawer != null &&
                (this.MainLayout.Drawer.SelectedPosition == Drawer.Position.LeftMenu ||
                 this.MainLayout.Drawer.SelectedPosition == Drawer.Position.RightMenu))
            {
                if (!this.MainLayout.IsInSearchMode)
                {
                    e.Cancel = true;
                    this.MainLayout.Drawer.SetDrawerPosition(Drawer.Position.Home, false, false);
                    return;
                }
            }

            if (this.NavigationService.CanGoBack)
            {
                if (!this.NavigationContext.QueryString.ContainsKey("clearSearch") ||
                    ViewModelLocator.CurrentUserViewModel == null ||
                    !ViewModelLocator.CurrentUserViewModel.ReloadSearch())
                {
                    if (this.MainLayout != null)
                    {
                        this.MainLayout.SetPosition(Drawer.Position.Home, false, null, true);
                    }
                }
               
                base.OnBackKeyPress(e);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (this.CurrentViewModel != null)
            {
                this.CurrentViewModel.PropertyChanged -= this.CurrentViewModelOnPropertyChanged;
            }

            this.Loaded -= this.OnLoaded;
            FacebookContextMenuService.HideCurrentContextMenu();
            Log.Write("Navigated from: {0}", this);
        }

        /// <summary>
        /// Method to clear the back stack when we've reached the end of an endpoint.
        /// </summary>
        protected void RemoveBackEntries()
        {
            while (this.NavigationService.CanGoBack)
            {
                this.NavigationService.RemoveBackEntry();
                FbNavService.Current.RemoveLastTransition();
            }

            if (OnBackStackCleared != null)
            {
                OnBackStackCleared(this, new EventArgs());
            }
        }

        /// <summary>
        ///     On navigated to method, initialize every page.
        /// </summary>
        /// <param name="e">The navigation event args.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (!this.NavigationService.PauseOnBack)
            {
                this.NavigationService.PauseOnBack = true;
            }

            this.CurrentNavigationMode = e.NavigationMode;
            if (this.CurrentViewModel != null)
            {
                this.CurrentViewModel.PropertyChanged += this.CurrentViewModelOnPropertyChanged;
            }

            if (e.NavigationMode != NavigationMode.Reset)
            {
                this.UpdateOrientation(this.Orientation);

                // Add local handlers
                this.Loaded += this.OnLoaded;
                this.hasNavigatedFrom = false;

                if (this.NavigationContext.QueryString.ContainsKey("closeSplash"))
                {
                    Dispatcher.BeginInvoke(() => AuthenticationService.Instance.CloseSplash());
                }

                if (this.NavigationContext.QueryString.ContainsKey("clearBackStack"))
                {
                    this.RemoveBackEntries();
                }

                Log.Write("Navigated to: {0}", this);
                AppBarService.Current.ButtonClick += this.OnAppBarEventReceived;
                AppBarService.Current.MenuClick += this.OnAppBarMenuEventReceived;

                if (e.Uri.ToString().Contains("clearBackStack") && !this.NavigationContext.QueryString.ContainsKey("clearBackStack"))
                {
                    this.RemoveBackEntries();
                }

                if (e.Uri.ToString().Contains("closeSplash") && !this.NavigationContext.QueryString.ContainsKey("closeSplash"))
                {
                    AuthenticationService.Instance.CloseSplash();
                }
            }
            else
            {
                if (this.CurrentViewModel != null)
                {
                    this.CurrentViewModel.Load(true);
                }

                if (ViewModelLocator.CurrentUserViewModel != null && ViewModelLocator.CurrentUserViewModel.HasSearchInfo)
                {
                    ViewModelLocator.CurrentUserViewModel.ResetSearch();
                    if (this.MainLayout != null)
                    {
                        this.MainLayout.ExitSearch(true);
                    }
                }
            }

            // From external link.
            if (this.NavigationContext.QueryString.ContainsKey("FromExternal"))
            {
                this.Initialize(e.NavigationMode, true);
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            if (!this.hasNavigatedFrom)
            {
                this.hasNavigatedFrom = true;
                AppBarService.Current.ButtonClick -= this.OnAppBarEventReceived;
                AppBarService.Current.MenuClick -= this.OnAppBarMenuEventReceived;
                var viewModel = this.DataContext as ViewModelBase;
                if (viewModel != null)
                {
                    viewModel.UnwireEventHandlers();
                }

                this.CurrentPopup = null;
            }
        }

        /// <summary>
        /// Method meant to be overriden for a custom refresh time out handler.
        /// </summary>
        protected virtual void OnRefreshTimeout()
        {
            Log.Write(string.Concat("Refreshing page on back nav timeout: ", this.GetType()));
        }

        /// <summary>
        /// Method meant to be overriden for a custom refresh on shake handler.
        /// </summary>
        protected virtual void OnShakeToRefresh(bool loadViewModel = true)
        {
            Log.Write(string.Concat("Refreshing page on shake: ", this.GetType()));
            if (this.HasUserLoggedIn && this.CurrentViewModel != null)
            {
                if (loadViewModel)
                {
                    this.CurrentViewModel.Load(true);
                }

                if (ViewModelLocator.FriendsViewModel != null)
                {
                    ViewModelLocator.FriendsViewModel.Load(true);
                }

                if (ViewModelLocator.CurrentUserViewModel != null)
                {
                    ViewModelLocator.CurrentUserViewModel.LoadJewelsData(true);
                    ViewModelLocator.CurrentUserViewModel.Load(true, this.OnLoadFromWebCompleteAction);
                }
            }
        }

        #endregion Methods

        #region Pivot Handling

        private void AddRemovePivotHandlers(bool add)
        {
            if (add)
            {
                this.pivot.LoadingPivotItem += this.OnLoadingPivotItem;
            }
            else
            {
                this.pivot.LoadingPivotItem -= this.OnLoadingPivotItem;
            }
        }

        #endregion Pivot Handling

        #region EventHandlers

        private void BasePageOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.UpdateOrientation(e.Orientation);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // OnLoaded event restores the state if it hasnt' already.
            if (PhoneApplicationService.Current.StartupMode == StartupMode.Launch && !BasePage.hasRestoredState)
            {
                BasePage.hasRestoredState = true;

                if (this.Pivot != null)
                {
                    if (PhoneApplicationService.Current.State.ContainsKey(PivotIndexKey))
                    {
                        var index = (int)PhoneApplicationService.Current.State[PivotIndexKey];
                        if (index <= this.pivot.Items.Count - 1)
                        {
                            this.pivot.SelectedIndex = index;
                        }
                    }

                    if (PhoneApplicationService.Current.State.ContainsKey(PivotTitleKey))
                    {
                        var title = this.Pivot.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
                        if (title != null && !string.IsNullOrEmpty(title.Text))
                        {
                            title.Text = PhoneApplicationService.Current.State[PivotTitleKey] as string;
                        }
                    }
                }

                if (this.WatermarkedTextBox != null && PhoneApplicationService.Current.State.ContainsKey(WatermarkedTextboxKey))
                {
                    this.WatermarkedTextBox.Text = (string)PhoneApplicationService.Current.State[WatermarkedTextboxKey];
                }

                this.RestorePageState(PhoneApplicationService.Current.State);
                PhoneApplicationService.Current.State.Clear();
            }

            AuthenticationService.Instance.InitializePostAppStart();
        }

        private void OnLoadingPivotItem(object sender, PivotItemEventArgs e)
        {
            var element = (e.Item as PivotItem).Content as FrameworkElement;
            if (element != null)
            {
                this.Dispatcher.BeginInvoke(
                    () =>
                        {
                            element.Visibility = Visibility.Visible;
                        });
            }
        }

        private void CurrentViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "DataLoadFailed":
                    if (this.ShowCentralDataErrorMessage)
                    {
                        ServiceLocator.RootFrame.IsDataLoadErrorMessageVisible = this.CurrentViewModel.DataLoadFailed;
                    }

                    break;
            }
        }

        #endregion EventHandlers
    }
}
