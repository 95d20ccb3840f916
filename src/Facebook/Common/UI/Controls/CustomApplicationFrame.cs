/*
 * Hosts page navigation in a frame whose template holds two parallel content slots, suffixed 0 and
 * 1, and animates between them with visual-state storyboards. Pages declare their own settings
 * (drawer enabled, top menu bar, system tray, top clip height, enter and leave transitions) as
 * attached properties, and query-string keys on the navigation URI can override them for a single
 * navigation. The Navigating handler resets visuals and records those overrides. OnContentChanged
 * then either swaps content directly or calls TransitionNewContent, which flips
 * currentContentPresenterID so the new* and old* accessors trade slots, and starts a storyboard
 * once the new page has loaded. TransitionStoryboard_Completed finishes a navigation by moving the
 * notifications control, resetting clips and states, initializing the page and raising
 * TransitionComplete.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Facebook.Common.UI.Views;
using Facebook.Extensions;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

#endregion

namespace Facebook.Common.UI.Controls
{
    public class CustomApplicationFrame : PhoneApplicationFrame
    {
        /// <summary>
        /// Raised at the end of TransitionStoryboard_Completed, both after an animated transition
        /// and after a direct content swap, with null event args.
        /// </summary>
        public event EventHandler TransitionComplete;
        #region DependencyProperty

        /// <summary>
        /// Defaults to true. Its change callback pushes the new value straight to the root frame's
        /// drawer, whichever object the property was set on.
        /// </summary>
        public static readonly DependencyProperty IsDrawerEnabledProperty = DependencyProperty.
            RegisterAttached("IsDrawerEnabled", typeof (bool), typeof (CustomApplicationFrame), new PropertyMetadata(
                true, IsDrawerEnabledChanged));

        /// <summary>
        /// Defaults to true. Its change callback shows or hides the template's fake system tray
        /// border on the root frame.
        /// </summary>
        public static readonly DependencyProperty IsSytemTrayVisibleProperty = DependencyProperty.
            RegisterAttached("IsSytemTrayVisible", typeof (bool), typeof (CustomApplicationFrame),
            new PropertyMetadata(true, IsSystemTrayVisibleChanged));

        /// <summary>
        /// Has no change callback, so the value only takes effect when the frame reads it at
        /// navigation time through GetIsTopMenuBarVisibleInternal.
        /// </summary>
        public static readonly DependencyProperty IsTopMenuBarVisibleProperty = DependencyProperty.
            RegisterAttached("IsTopMenuBarVisible", typeof (bool), typeof (CustomApplicationFrame), new PropertyMetadata(
                true));

        /// <summary>
        /// Transition played when the page is left by a Back navigation. The default None makes
        /// OnContentChanged swap content without animation.
        /// </summary>
        public static readonly DependencyProperty NavigationFromTransitionProperty = DependencyProperty.
            RegisterAttached("NavigationFromTransition", typeof (NavigationTransitions),
            typeof (CustomApplicationFrame), new PropertyMetadata(NavigationTransitions.None));

        /// <summary>
        /// Transition played when the page is entered by a forward navigation. The default None
        /// means no animation.
        /// </summary>
        public static readonly DependencyProperty NavigationToTransitionProperty = DependencyProperty.
            RegisterAttached("NavigationToTransition", typeof (NavigationTransitions), typeof (CustomApplicationFrame),
            new PropertyMetadata(NavigationTransitions.None));

        /// <summary>
        /// Height in layout units hidden at the top of the page's content slot by a clip during
        /// transitions, for example 72 hides the top 72 units. The default is 0.
        /// </summary>
        public static readonly DependencyProperty TopClipProperty = DependencyProperty.
            RegisterAttached("TopClip", typeof (double), typeof (CustomApplicationFrame), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IsDataLoadErrorMessageVisibleProperty =
            DependencyProperty.
                RegisterAttached("IsDataLoadErrorMessageVisible", typeof (bool), typeof (CustomApplicationFrame),
                    new PropertyMetadata(false));

        #endregion

        #region Constructor

        /// <summary>
        /// Query-string keys read from the mapped navigation URI in
        /// CustomApplicationFrameNavigating. The Get*QueryString helpers below build matching
        /// fragments.
        /// </summary>
        private const string TopMenuBarQueryString = "ShowTopMenu";
        private const string ToTransitionQueryString = "ToTransition";
        private const string FromTransitionQueryString = "FromTransition";
        private const string TopClipQueryString = "TopClip";
        private const string EnableDrawerQueryString = "EnableDrawer";

        /// <summary>
        /// Attaches the Navigating handler here, so overrides are parsed before any content change
        /// happens.
        /// </summary>
        public CustomApplicationFrame()
        {
            Navigating += CustomApplicationFrameNavigating;
        }

        #endregion

        #region Public properties and methods

        /// <summary>
        /// Set from the template part named MainLayout in OnApplyTemplate. It stays null if the
        /// template lacks that part.
        /// </summary>
        public MainLayout MainLayout { get; set; }

        /// <summary>
        /// Produces a fragment such as "EnableDrawer=True" (bool formats as True/False), which
        /// Convert.ToBoolean parses back. Unlike the transition helpers it has no leading
        /// ampersand.
        /// </summary>
        public static string GetEnableDrawerQueryString(bool enable)
        {
            return string.Format("{0}={1}", EnableDrawerQueryString, enable);
        }

        /// <summary>
        /// Prefixes an ampersand, so the result can be appended after an existing query parameter.
        /// The enum name is written, for example "&amp;FromTransition=SlideAwayToRight", and read
        /// back as a string.
        /// </summary>
        public static string GetFromTransitionQueryString(NavigationTransitions transition)
        {
            return string.Format("&{0}={1}", FromTransitionQueryString, transition);
        }

        /// <summary>
        /// Goes through the root frame instead of reading the property directly, so an EnableDrawer
        /// query override for the current navigation wins over the page's own value.
        /// </summary>
        public static bool GetIsDrawerEnabled(DependencyObject obj)
        {
            return ServiceLocator.RootFrame.GetIsDrawerEnabledInternal(obj);
        }

        public static bool GetIsSytemTrayVisible(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsSytemTrayVisibleProperty);
        }

        public static bool GetIsTopMenuBarVisible(DependencyObject obj)
        {
            return ServiceLocator.RootFrame.GetIsTopMenuBarVisibleInternal(obj);
        }

        /// <summary>
        /// A null object yields None, which callers treat as "no animation".
        /// </summary>
        public static NavigationTransitions GetNavigationFromTransition(DependencyObject obj)
        {
            if (obj != null) {
                return (NavigationTransitions) obj.GetValue(NavigationFromTransitionProperty);
            }

            return NavigationTransitions.None;
        }

        public static NavigationTransitions GetNavigationToTransition(DependencyObject obj)
        {
            if (obj != null) {
                return (NavigationTransitions) obj.GetValue(NavigationToTransitionProperty);
            }

            return NavigationTransitions.None;
        }

        public static string GetToTransitionQueryString(NavigationTransitions transition)
        {
            return string.Format("&{0}={1}", ToTransitionQueryString, transition);
        }

        /// <summary>
        /// Routed through the root frame so a TopClip query override takes precedence over the
        /// page's value.
        /// </summary>
        public static double GetTopClip(DependencyObject obj)
        {
            return ServiceLocator.RootFrame.GetTopClipInternal(obj);
        }

        public static string GetTopClipQueryString(double clipSize)
        {
            return string.Format("{0}={1}", TopClipQueryString, clipSize);
        }

        public static string GetTopMenuBarQueryString(bool showMenu)
        {
            return string.Format("{0}={1}", TopMenuBarQueryString, showMenu);
        }

        /// <summary>
        /// The setters ignore a null target, except SetIsSytemTrayVisible, which calls SetValue on
        /// it unconditionally.
        /// </summary>
        public static void SetIsDrawerEnabled(DependencyObject obj, bool value)
        {
            if (obj != null) {
                obj.SetValue(IsDrawerEnabledProperty, value);
            }
        }

        public static void SetIsSytemTrayVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSytemTrayVisibleProperty, value);
        }

        public static void SetIsTopMenuBarVisible(DependencyObject obj, bool value)
        {
            if (obj != null) {
                obj.SetValue(IsTopMenuBarVisibleProperty, value);
            }
        }

        public static void SetNavigationFromTransition(DependencyObject obj, NavigationTransitions value)
        {
            if (obj != null) {
                obj.SetValue(NavigationFromTransitionProperty, value);
            }
        }

        public static void SetNavigationToTransition(DependencyObject obj, NavigationTransitions value)
        {
            if (obj != null) {
                obj.SetValue(NavigationToTransitionProperty, value);
            }
        }

        public static void SetTopClip(DependencyObject obj, double value)
        {
            if (obj != null) {
                obj.SetValue(TopClipProperty, value);
            }
        }

        public static bool GetIsDataLoadErrorMessageVisible(DependencyObject obj)
        {
            if (obj != null) return (bool)obj.GetValue(IsDataLoadErrorMessageVisibleProperty);
            return false;
        }

        public static void SetIsDataLoadErrorMessageVisible(DependencyObject obj, bool value)
        {
            if (obj != null) {
                obj.SetValue(IsDataLoadErrorMessageVisibleProperty, value);
            }
        }

        /// <summary>
        /// Instance wrapper that stores the same attached property on the frame itself rather than
        /// on a page.
        /// </summary>
        public bool IsDataLoadErrorMessageVisible
        {
            get
            {
                return (bool) this.GetValue(IsDataLoadErrorMessageVisibleProperty);
            }
            set
            {
                this.SetValue(IsDataLoadErrorMessageVisibleProperty, value);
            }
        }

        /// <summary>
        /// A nullable override parsed from the URI takes precedence. With no override, a null
        /// object counts as enabled, matching the property default of true.
        /// </summary>
        public bool GetIsDrawerEnabledInternal(DependencyObject obj)
        {
            if (overrideEnableDrawer.HasValue)
                return overrideEnableDrawer.Value;
            return obj == null || (bool) obj.GetValue(IsDrawerEnabledProperty);
        }

        /// <summary>
        /// Same precedence as the drawer check: a query override first, then the page value, and
        /// true when there is no page.
        /// </summary>
        public bool GetIsTopMenuBarVisibleInternal(DependencyObject obj)
        {
            if (overrideHideTopMenu.HasValue)
                return overrideHideTopMenu.Value;
            return obj == null || (bool) obj.GetValue(IsTopMenuBarVisibleProperty);
        }

        /// <summary>
        /// With useOld set, it reads the clip saved from the previous navigation instead of the
        /// current one. Back transitions use it to clip the outgoing page. If neither override
        /// applies, it reads the page value, or 0 for a null object.
        /// </summary>
        public double GetTopClipInternal(DependencyObject obj, bool useOld = false)
        {
            if (!useOld && overrideTopClip.HasValue)
                return overrideTopClip.Value;
            if (useOld && overrideOldTopClip.HasValue)
                return overrideOldTopClip.Value;
            if (obj != null) {
                return (double) obj.GetValue(TopClipProperty);
            }

            return 0.0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MainLayout = GetTemplateChild("MainLayout") as MainLayout;

            if (MainLayout != null) {
                MainLayout.Loaded += MainLayout_Loaded;
                MainLayout.SelectionChanged += MainLayout_SelectionChanged;
                MainLayout.HideMainContent += MainLayout_HideMainContent;
            }

            // Get first frame
            mainContent1 = GetTemplateChild("MainContent1") as FrameworkElement;
            if (mainContent1 != null) {
                topMenuBar1 = GetTemplateChild("TopMenuBar1") as FrameworkElement;
                // Applies the current page's top-bar setting immediately, because content may
                // already be set before the template is applied.
                if (topMenuBar1 != null && Content != null)
                    topMenuBar1.Visibility = GetIsTopMenuBarVisibleInternal(Content as DependencyObject)
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                // Both slots' menu and people buttons share the same handlers, so taps work
                // whichever slot is in front.
                var menuButton = GetTemplateChild("MenuButton1") as FrameworkElement;
                if (menuButton != null) {
                    menuButton.Tap += MenuButton_Tap;
                }

                var peopleButton = GetTemplateChild("PeopleButton1") as FrameworkElement;
                if (peopleButton != null) {
                    peopleButton.Tap += PeopleButton_Tap;
                }

                contentPresenter1 = GetTemplateChild("ContentPresenter1") as ContentPresenter;
                jewelsPlaceHolder1 = GetTemplateChild("JewelsPlaceHolder1") as ContentControl;
            }

            // Get second frame
            mainContent0 = GetTemplateChild("MainContent0") as FrameworkElement;
            if (mainContent0 != null) {
                topMenuBar0 = GetTemplateChild("TopMenuBar0") as FrameworkElement;
                if (topMenuBar0 != null && Content != null)
                    topMenuBar0.Visibility = GetIsTopMenuBarVisibleInternal(Content as DependencyObject)
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                var menuButton = GetTemplateChild("MenuButton0") as FrameworkElement;
                if (menuButton != null) {
                    menuButton.Tap += MenuButton_Tap;
                }

                var peopleButton = GetTemplateChild("PeopleButton0") as FrameworkElement;
                if (peopleButton != null) {
                    peopleButton.Tap += PeopleButton_Tap;
                }

                contentPresenter0 = GetTemplateChild("ContentPresenter0") as ContentPresenter;
                jewelsPlaceHolder0 = GetTemplateChild("JewelsPlaceHolder0") as ContentControl;
            }

            // Get FakeSystemTray
            fakeSystemTray = GetTemplateChild("FakeSystemTray") as Border;

            // This single notifications control is moved between the two jewels placeholders as
            // the slots swap.
            jewelsControl = GetTemplateChild("notificationsIndicator") as FrameworkElement;

            // Replays the content change with no old content, so a page set before the template
            // existed is placed into the freshly found presenters.
            if (Content != null) {
                OnContentChanged(null, Content);
            }
        }

        public void ShowHideFakeSystemTray(bool isVisible)
        {
            if (fakeSystemTray != null) {
                fakeSystemTray.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Nothing is placed until both slot presenters exist, which means the template must have
        /// been applied first. The animated path is taken for a forward navigation when the new
        /// page's To transition is not None, and for a Back navigation when the old page's From
        /// transition is not None. Query-string transition overrides are not considered at this
        /// point.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (oldContentPresenter == null || newContentPresenter == null || newContent == null) return;

            if (oldContentPresenter != null && newContentPresenter != null && (navigatingMode != NavigationMode.Back &&
                                                                               GetNavigationToTransition(
                                                                                   newContent as DependencyObject) !=
                                                                               NavigationTransitions.None ||
                                                                               navigatingMode ==
                                                                               NavigationMode.Back &&
                                                                               GetNavigationFromTransition(
                                                                                   oldContent as DependencyObject) !=
                                                                               NavigationTransitions.None)) {
                TransitionNewContent(oldContent, newContent);
            }
            else {
                // Direct swap: the top bar visibility is set from the page, the new slot is made
                // fully opaque in case HideMainContent had faded it, and the old slot is emptied.
                if (newTopMenuBar != null) {
                    newTopMenuBar.Visibility = GetIsTopMenuBarVisibleInternal(newContent as DependencyObject)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
                else if (MainLayout != null) {
                            newMainContent.Margin = new Thickness(0, 0, 0, 0);
                }

                if (newContentPresenter != null) {
                    newContentPresenter.Opacity = 1;
                    newContentPresenter.Content = newContent;
                }
                else {
                    base.OnContentChanged(oldContent, newContent);
                }
                if (oldContentPresenter != null) {
                    oldContentPresenter.Content = null;
                }
                // Called by hand with null arguments so a swap without animation goes through the
                // same finishing steps as an animated one.
                TransitionStoryboard_Completed(null, null);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Ignores which object changed and forwards the value to the root frame's drawer. It does
        /// nothing until MainLayout and its Drawer exist.
        /// </summary>
        private static void IsDrawerEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (ServiceLocator.RootFrame != null && ServiceLocator.RootFrame.MainLayout != null &&
                ServiceLocator.RootFrame.MainLayout.Drawer != null) {
                ServiceLocator.RootFrame.MainLayout.SetDrawerEnabled((bool) args.NewValue);
            }
        }

        private static void IsSystemTrayVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (ServiceLocator.RootFrame != null) {
                ServiceLocator.RootFrame.ShowHideFakeSystemTray((bool) e.NewValue);
            }
        }

        #endregion


        /// <summary>
        /// The notifications control that TransitionStoryboard_Completed reparents into whichever
        /// jewels placeholder belongs to the front slot.
        /// </summary>
        private FrameworkElement jewelsControl;

        private FrameworkElement mainContent1;
        private FrameworkElement mainContent0;

        private int currentContentPresenterID = 1;
        /// <summary>
        /// Mode of the latest navigation handled. Back changes which transition property is read,
        /// how visual-state names are built, and which page gets clipped.
        /// </summary>
        private NavigationMode navigatingMode;

        /// <summary>
        /// Per-navigation overrides parsed from query strings. A null or empty value means the
        /// page's own attached property is used.
        /// </summary>
        private bool? overrideEnableDrawer;
        private string overrideFromTransition;
        private bool? overrideHideTopMenu;
        /// <summary>
        /// Holds the TopClip override of the previous navigation, so a Back transition can clip the
        /// outgoing page by the height it was shown with.
        /// </summary>
        private double? overrideOldTopClip;
        private string overrideToTransition;
        private double? overrideTopClip;

        private ContentPresenter contentPresenter1;
        private ContentPresenter contentPresenter0;

        private ContentControl jewelsPlaceHolder1;
        private ContentControl jewelsPlaceHolder0;

        private FrameworkElement topMenuBar1;
        private FrameworkElement topMenuBar0;

        private Border fakeSystemTray;

        /// <summary>
        /// With currentContentPresenterID 1 this returns mainContent1, and with 0 it returns
        /// mainContent0. The old* counterpart returns the other one.
        /// </summary>
        private FrameworkElement newMainContent
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return mainContent1;
                return mainContent0;
            }
        }

        private FrameworkElement oldMainContent
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return mainContent0;
                return mainContent1;
            }
        }

        private ContentPresenter newContentPresenter
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return contentPresenter1;
                return contentPresenter0;
            }
        }

        private ContentPresenter oldContentPresenter
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return contentPresenter0;
                return contentPresenter1;
            }
        }

        private FrameworkElement newTopMenuBar
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return topMenuBar1;
                return topMenuBar0;
            }
        }

        private FrameworkElement oldTopMenuBar
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return topMenuBar0;
                return topMenuBar1;
            }
        }

        private ContentControl newJewelsPlaceHolder
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return jewelsPlaceHolder1;
                return jewelsPlaceHolder0;
            }
        }

        private ContentControl oldJewelsPlaceHolder
        {
            get
            {
                if (currentContentPresenterID == 1)
                    return jewelsPlaceHolder0;
                return jewelsPlaceHolder1;
            }
        }

        /// <summary>
        /// The URI is first passed through FacebookUriMapper, so overrides come from the mapped
        /// URI's query string. Navigations to the external placeholder URI, and navigations whose
        /// mapped URI equals the current source, skip the reset and keep the existing overrides.
        /// </summary>
        private void CustomApplicationFrameNavigating(object sender, NavigatingCancelEventArgs e)
        {
            var convertedUri = new FacebookUriMapper().MapUri(e.Uri);
            if (e.Uri.ToString() != "app://external/" && CurrentSource != convertedUri) {
                // Clears clips, margins and the old slot's content from any earlier transition
                // before the new page arrives.
                ResetState();

                navigatingMode = e.NavigationMode;

                var queryDict = convertedUri.QueryStringToDictionary();

                if (queryDict.ContainsKey(ToTransitionQueryString)) {
                    overrideToTransition = queryDict[ToTransitionQueryString];
                }
                else {
                    overrideToTransition = null;
                }

                // On a Back navigation without a FromTransition key, the earlier value is kept, so
                // it can still drive the leave animation. TransitionNewContent clears it once it
                // has been used.
                if (queryDict.ContainsKey(FromTransitionQueryString)) {
                    overrideFromTransition = queryDict[FromTransitionQueryString];
                }
                else if (e.NavigationMode != NavigationMode.Back) {
                    overrideFromTransition = null;
                }

                if (queryDict.ContainsKey(TopMenuBarQueryString)) {
                    overrideHideTopMenu = Convert.ToBoolean(queryDict[TopMenuBarQueryString]);
                }
                else {
                    overrideHideTopMenu = null;
                }

                // Saves the outgoing page's clip override before it is replaced. For example, if
                // TopClip was 72 and the new URI has no TopClip key, the old value becomes 72 and
                // the current one becomes null.
                overrideOldTopClip = overrideTopClip;
                if (queryDict.ContainsKey(TopClipQueryString)) {
                    overrideTopClip = Convert.ToDouble(queryDict[TopClipQueryString]);
                }
                else {
                    overrideTopClip = null;
                }

                if (queryDict.ContainsKey(EnableDrawerQueryString)) {
                    overrideEnableDrawer = Convert.ToBoolean(queryDict[EnableDrawerQueryString]);
                }
                else {
                    overrideEnableDrawer = null;
                }
            }
            else {
                // A Back navigation that the app did not start, such as returning from outside the
                // app, re-initializes the current page without a transition.
                if (e.NavigationMode == NavigationMode.Back && !e.IsNavigationInitiator)
                    TransitionBackIn();
            }
        }

        /// <summary>
        /// Storyboards are looked up by group and state name in the visual state groups attached to
        /// the ClientArea template part. It returns null if that part, group or state is absent.
        /// </summary>
        private Storyboard GetStoryboard(string visualStateGroupName, string visualStateName)
        {
            // Retrieve the storyboard from the visual states of the client area
            var storyboardHolder = GetTemplateChild("ClientArea") as FrameworkElement;
            if (storyboardHolder != null)
                foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(storyboardHolder)) {
                    if (group.Name.Equals(visualStateGroupName)) {
                        foreach (VisualState state in group.States) {
                            if (state.Name.Equals(visualStateName)) {
                                return state.Storyboard;
                            }
                        }
                    }
                }

            return null;
        }

        /// <summary>
        /// Jumps the frame to the PortraitReset state and brings the current new slot to the front
        /// without animation. It then clears both clips, zeroes the new slot's margin and empties
        /// the old presenter.
        /// </summary>
        private void ResetState()
        {
            if (newMainContent != null) {
                var resetPrefix = "Portrait";
                // resetPrefix is fixed to Portrait, so this always enters the PortraitReset state.
                VisualStateManager.GoToState(this, string.Format("{0}Reset", resetPrefix), false);
                VisualStateManager.GoToState(this, string.Format("NewContentToFront{0}", currentContentPresenterID),
                    false);
                newMainContent.Clip = null;
                newMainContent.Margin = new Thickness(0, 0, 0, 0);
            }

            if (oldMainContent != null) {
                oldMainContent.Clip = null;
            }

            if (oldContentPresenter != null) {
                oldContentPresenter.Content = null;
            }
        }

        /// <summary>
        /// Slide-away transitions move the old page off screen, so the old slot must stay above the
        /// new one to be seen leaving.
        /// </summary>
        private bool ShouldOldContentBeTopMost(string transition)
        {
            return transition == NavigationTransitions.SlideAwayToBottom.ToString() ||
                   transition == NavigationTransitions.SlideAwayToRight.ToString();
        }

        /// <summary>
        /// Re-initializes the visible page as a Back navigation. Hit testing stays enabled only
        /// when the drawer exists and sits at Home.
        /// </summary>
        private void TransitionBackIn()
        {
            navigatingMode = NavigationMode.Back;
            var currentPage = Content as BasePage;

            if (currentPage != null) {
                var enableHitTest = true;
                if (MainLayout == null || MainLayout.Drawer == null ||
                    MainLayout.Drawer.SelectedPosition != Drawer.Position.Home)
                    enableHitTest = false;

                currentPage.Initialize(navigatingMode, enableHitTest);
            }
        }

        /// <summary>
        /// If the drawer is open, it first slides home and retries from its completion callback.
        /// The early return keeps the slot toggle below from running twice.
        /// </summary>
        private void TransitionNewContent(object oldContent, object newContent)
        {
            if (MainLayout.Drawer != null && MainLayout.Drawer.SelectedPosition != Drawer.Position.Home) {
                MainLayout.SetPosition(Drawer.Position.Home, true, () => {
                                                                       TransitionNewContent(oldContent, newContent);
                                                                   });
                return;
            }
            // Toggles 1 to 0 or 0 to 1, so the accessors now treat the other slot as new. Example:
            // ID 1 becomes (1+1)%2 = 0, so newContentPresenter is contentPresenter0.
            currentContentPresenterID = (currentContentPresenterID + 1)%2;

            if (oldContent is BasePage) {
                (oldContent as BasePage).ApplicationBar = null;
            }

            string resetPrefix = "Portrait";

            // Back uses the From transition of the page being left, and forward uses the To
            // transition of the page being entered. A query override wins in each case and is
            // consumed here, so it applies only once.
            string transition = null;
            if (navigatingMode == NavigationMode.Back) {
                if (!string.IsNullOrEmpty(overrideFromTransition)) {
                    transition = overrideFromTransition;
                }
                else {
                    transition = GetNavigationFromTransition(oldContent as DependencyObject).ToString();
                }
                overrideFromTransition = null;
            }
            else {
                if (!string.IsNullOrEmpty(overrideToTransition)) {
                    transition = overrideToTransition;
                }
                else {
                    transition = GetNavigationToTransition(newContent as DependencyObject).ToString();
                }
                overrideToTransition = null;
            }

            if (newTopMenuBar != null) {
                newTopMenuBar.Visibility = GetIsTopMenuBarVisibleInternal(newContent as DependencyObject)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            else if (newMainContent != null) {
                newMainContent.Margin = new Thickness(0, 0, 0, 0);
            }

            // Sets the z-order state for the current slot, such as NewContentToFront0 or
            // OldContentToFront0.
            if (ShouldOldContentBeTopMost(transition)) {
                VisualStateManager.GoToState(this, string.Format("OldContentToFront{0}", currentContentPresenterID),
                    false);
            }
            else {
                VisualStateManager.GoToState(this, string.Format("NewContentToFront{0}", currentContentPresenterID),
                    false);
            }

            // Puts the slots at the transition's start pose without animation. Forward state names
            // carry the new slot ID, for example PortraitResetSlideAwayToRight0, while Back names
            // carry no ID.
            if (oldContent != null) {
                if (navigatingMode != NavigationMode.Back) {
                    VisualStateManager.GoToState(this,
                        string.Format("{0}Reset{1}{2}", resetPrefix, transition, currentContentPresenterID), false);
                }
                else {
                    VisualStateManager.GoToState(this, string.Format("{0}Reset{1}", resetPrefix, transition), false);
                }
            }

            newContentPresenter.Opacity = 1;

            if (MainLayout.Drawer != null) {
                MainLayout.Drawer.IsDrawerEnabled = GetIsDrawerEnabledInternal(newContent as DependencyObject);
            }
            ShowHideFakeSystemTray(GetIsSytemTrayVisible(newContent as DependencyObject));
            // The storyboard state name matches the reset state. For Back it carries the other
            // slot's ID: with ID 0 this becomes Portrait{transition}1.
            var transitionSuffix = string.Format("{0}{1}", resetPrefix, transition);
            if (navigatingMode == NavigationMode.Back)
                transitionSuffix = string.Format("{0}{1}{2}", resetPrefix, transition,
                    (currentContentPresenterID + 1)%2);
            var storyboard = GetStoryboard(string.Format("{0}Transitions", resetPrefix), transitionSuffix);
            if (storyboard != null) {
                // Removing before adding keeps exactly one Completed subscription when the same
                // storyboard is reused across navigations.
                storyboard.Completed -= TransitionStoryboard_Completed;
                storyboard.Completed += TransitionStoryboard_Completed;
            }

            RoutedEventHandler newContentLoadedDelegate = null;
            // Runs once, when the new page fires Loaded. It removes itself first so a later Loaded
            // of the same page does not restart the transition.
            newContentLoadedDelegate = delegate {
                                           (newContent as FrameworkElement).Loaded -= newContentLoadedDelegate;
                                           // Deferred through the dispatcher so the clip
                                           // rectangles read ActualWidth and ActualHeight after
                                           // the page has loaded.
                                           Deployment.Current.Dispatcher.BeginInvoke(() => {
                                                                                         if (oldContent != null) {
                                                                                         // On Back, the outgoing slot is clipped by the saved
                                                                                         // old TopClip. If that height is non-zero, the
                                                                                         // notifications control moves to the new slot right
                                                                                         // away instead of waiting for completion.
                                                                                         if (navigatingMode ==
                                                                                             NavigationMode.Back) {
                                                                                         var p =
                                                                                         GetTopClipInternal(
                                                                                         oldContent as DependencyObject,
                                                                                         true);
                                                                                         oldMainContent.Clip =
                                                                                         new RectangleGeometry {
                                                                                         Rect = new Rect(0, p,
                                                                                         oldMainContent.ActualWidth,
                                                                                         oldMainContent.ActualHeight)
                                                                                     };
                                                                                         if (p != 0) {
                                                                                         oldJewelsPlaceHolder.Content = null;
                                                                                         newJewelsPlaceHolder.Content =
                                                                                         jewelsControl;
                                                                                     }
                                                                                     }
                                                                                         else {
                                                                                         // Going forward, the incoming slot is clipped from
                                                                                         // the new page's TopClip down. For example, with
                                                                                         // TopClip 72 and a slot 800 high, the rect starts at
                                                                                         // y=72 with height 800.
                                                                                         var by =
                                                                                         GetTopClipInternal(
                                                                                         newContent as DependencyObject);
                                                                                         newMainContent.Clip =
                                                                                         new RectangleGeometry {
                                                                                         Rect = new Rect(0, by,
                                                                                         newMainContent.ActualWidth,
                                                                                         newMainContent.ActualHeight)
                                                                                     };
                                                                                     }

                                                                                         // Plays the storyboard state with transitions. A
                                                                                         // first page with no old content skips animation and
                                                                                         // finishes at once.
                                                                                         VisualStateManager.GoToState
                                                                                             (this, transitionSuffix, true);
                                                                                 }
                                                                                         else {
                                                                                         TransitionStoryboard_Completed
                                                                                             (null, null);
                                                                                 }
                                                                                     });
                                       };
            (newContent as FrameworkElement).Loaded += newContentLoadedDelegate;

            // Both presenters are filled after the Loaded handler is attached, so the handler is
            // in place when the new page loads. The old page stays in its slot so it is visible
            // while it animates out.
            newContentPresenter.Content = newContent;
            oldContentPresenter.Content = oldContent;
        }

        /// <summary>
        /// The sender is the storyboard when it really completed, and null when called by hand, in
        /// which case there is nothing to unsubscribe.
        /// </summary>
        private void TransitionStoryboard_Completed(object sender, EventArgs e)
        {
            var storyboard = sender as Storyboard;
            if (storyboard != null)
                storyboard.Completed -= TransitionStoryboard_Completed;

            // The notifications control is moved into the front slot's placeholder before
            // ResetState empties the old slot.
            oldJewelsPlaceHolder.Content = null;

            newJewelsPlaceHolder.Content = jewelsControl;

            ResetState();

            var newPage = Content as BasePage;
            if (newPage != null) {
                // The page gets hit testing only while the drawer sits at Home. Without a drawer
                // it stays enabled.
                var enableHitTest = true;
                if (MainLayout != null && MainLayout.Drawer != null) {
                    enableHitTest = MainLayout.Drawer.SelectedPosition == Drawer.Position.Home;
                }
                newPage.Initialize(navigatingMode, enableHitTest);

                // Syncs the platform system tray with the page's IsSytemTrayVisible value.
                SystemTray.SetIsVisible(newPage, GetIsSytemTrayVisible(newPage));
            }

            if (MainLayout != null && MainLayout.Drawer != null) {
                // The drawer setting is read again here, so an EnableDrawer override from the URI
                // is applied even when no animation ran.
                var enableDrawer = GetIsDrawerEnabledInternal(Content as DependencyObject);
                MainLayout.SetDrawerEnabled(enableDrawer);
                if (MainLayout.Drawer.IsEnabled)
                    MainLayout.Refresh();
            }

            if (TransitionComplete != null)
                TransitionComplete(this, null);
        }

        /// <summary>
        /// Only fades the front slot. OnContentChanged and TransitionNewContent restore opacity 1
        /// on the next navigation.
        /// </summary>
        private void MainLayout_HideMainContent(object sender, EventArgs e)
        {
            if (newContentPresenter != null)
                newContentPresenter.Opacity = 0;
        }

        /// <summary>
        /// These handlers call MainLayout without a null check. They are only attached in
        /// OnApplyTemplate, which runs independently of whether MainLayout was found.
        /// </summary>
        private void PeopleButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MainLayout.SetPosition(Drawer.Position.RightMenu);
        }

        private void MenuButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MainLayout.SetPosition(Drawer.Position.LeftMenu);
        }

        /// <summary>
        /// Applies the drawer setting once the layout has loaded, since a page may have been set
        /// before the drawer existed.
        /// </summary>
        private void MainLayout_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainLayout.Drawer != null && Content != null) {
                MainLayout.Drawer.IsDrawerEnabled = GetIsDrawerEnabledInternal(Content as DependencyObject);
                if(MainLayout.Drawer.IsEnabled)
                    MainLayout.Refresh();
            }
        }

        /// <summary>
        /// Tells the current page whether the content panel is in view after the drawer position
        /// changes. Other content types are ignored.
        /// </summary>
        private void MainLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Content is BasePage)
                (Content as BasePage).OnMainLayoutPositionChanged(MainLayout.IsContentPanelInViewPort);
        }
    }
}
