/*
 * Implements a side drawer that lays a left menu, main content and right menu side by side and
 * slides them horizontally through one TranslateTransform. OnApplyTemplate resolves the named
 * template parts, OnSizeChanged derives three snap offsets from their widths, and the manipulation
 * handlers pan the content with the finger. On release the drawer either flicks one step or snaps
 * to the nearest offset. Each move to a resting place goes through SetPosition, which records the
 * position, drives the visual state named after it, lets only the matching panel take input and
 * raises PositionChanged. The private state field tracks whether a drag or an animation is under
 * way, so a release during an animation does not start a second snap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Facebook.Common.UI.Views;

namespace Facebook.Common.UI.Controls
{
    public class Drawer : ContentControl
    {
        #region Enums
        /// <summary>
        /// Idle between gestures, Manipulating while a finger drags, and Animating from SetPosition
        /// or a visual state transition. It returns to Idle when the storyboard completes, when the
        /// state group lands, or on a release.
        /// </summary>
        private enum ManipulationState
        {
            Idle,
            Manipulating,
            Animating
        }

        #endregion
        /// <summary>
        /// The order matters: each value's integer equals its index in snapPoints, and
        /// SnapIfRequired and OnFlick cast between them, so LeftMenu must stay 0, Home 1 and
        /// RightMenu 2.
        /// </summary>
        public enum Position
        {
            LeftMenu,
            Home,
            RightMenu
        }
        #region Fields
        #region UI Controls
        private Canvas surface;
        private StackPanel itemsPanel;
        private TranslateTransform transform;

        private FrameworkElement leftPart;
        private FrameworkElement centerPart;
        private FrameworkElement rightPart;

        private Button leftButton;
        private Button rightButton;

        #endregion

        /// <summary>
        /// Transform X offsets indexed like Position: 0 shows the left menu, minus the left part's
        /// width shows the centre, and minus the overflow width shows the right menu. Filled by
        /// OnSizeChanged.
        /// </summary>
        private readonly double[] snapPoints = new double[3];

        /// <summary>
        /// Replaced whenever a non-null Transform is assigned.
        /// </summary>
        private Storyboard storyboard = new Storyboard();
        private DoubleAnimation animation = new DoubleAnimation();

        private ManipulationState state;
        private Position position;

        /// <summary>
        /// Width of the whole items panel, the leftward travel of the right menu (maxWidth =
        /// totalWidth minus the control's width), and the left part's width; all three are
        /// recomputed by OnSizeChanged.
        /// </summary>
        private double totalWidth;
        private double maxWidth;
        private double leftWidth;

        private bool disableManipulation = false;

        /// <summary>
        /// Raised by SetPosition for every programmatic or gesture move unless the caller
        /// suppresses it, including moves where the position does not change.
        /// </summary>
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// Raised when the storyboard of the Home state in the PositionStates group completes.
        /// </summary>
        public event EventHandler Centered;

        /// <summary>
        /// Raised by SetDrawerPosition before the move, only when the caller asks to hide the main
        /// content.
        /// </summary>
        public event EventHandler HideMainContent;

        #endregion Fields

        #region Constructors and Destructors

        public Drawer()
        {
            DefaultStyleKey = typeof(Drawer);
            // Layout changes of the control itself recompute the snap points; the first layout
            // pass places the drawer at Home without animation.
            this.SizeChanged += OnSizeChanged;
            this.LayoutUpdated += OnFirstLayoutUpdated;
            this.Unloaded += DrawerUnloaded;
            IsDrawerEnabled = true;
        }
       
        #endregion Constructors and Destructors

        #region Static Properties

        public static readonly DependencyProperty LeftContentProperty = DependencyProperty
            .Register("LeftContent", typeof(object), typeof(Drawer), new PropertyMetadata(null));

        public static readonly DependencyProperty LeftContentTemplateProperty = DependencyProperty
            .Register("LeftContentTemplate", typeof(DataTemplate), typeof(Drawer), new PropertyMetadata(null));

        public static readonly DependencyProperty RightContentProperty = DependencyProperty
            .Register("RightContent", typeof(object), typeof(Drawer), new PropertyMetadata(null));

        public static readonly DependencyProperty RightContentTemplateProperty = DependencyProperty
            .Register("RightContentTemplate", typeof(DataTemplate), typeof(Drawer), new PropertyMetadata(null));

        public static readonly DependencyProperty BannerBackgroundProperty = DependencyProperty
            .Register("BannerBackground", typeof(Brush), typeof(Drawer), new PropertyMetadata(null));

        #endregion Static Properties

        #region Public Properties

        public object LeftContent
        {
            get { return (object)this.GetValue(LeftContentProperty); }
            set { this.SetValue(LeftContentProperty, value); }
        }

        public DataTemplate LeftContentTemplate
        {
            get { return (DataTemplate)this.GetValue(LeftContentTemplateProperty); }
            set { this.SetValue(LeftContentTemplateProperty, value); }
        }

        public object RightContent
        {
            get { return (object)this.GetValue(RightContentProperty); }
            set { this.SetValue(RightContentProperty, value); }
        }

        public DataTemplate RightContentTemplate
        {
            get { return (DataTemplate)this.GetValue(RightContentTemplateProperty); }
            set { this.SetValue(RightContentTemplateProperty, value); }
        }

        public Brush BannerBackground
        {
            get { return (Brush)this.GetValue(BannerBackgroundProperty); }
            set { this.SetValue(BannerBackgroundProperty, value); }
        }

        public Position SelectedPosition
        {
            get { return position; }
        }

        /// <summary>
        /// Checked by all three manipulation handlers only; buttons, close taps and
        /// SetDrawerPosition still move the drawer when it is false.
        /// </summary>
        public bool IsDrawerEnabled
        {
            get;
            set;
        }

        public UIElement CloseLeftDrawerPart { get; set; }

        public UIElement CloseRightDrawerPart { get; set; }

        /// <summary>
        /// Blocks dragging only while the drawer rests at Home; with a menu open the user can still
        /// drag it closed.
        /// </summary>
        public bool DisableManipulation
        {
            get { return disableManipulation; }
            set { disableManipulation = value; }
        }
        #endregion Public Properties

        #region Protected Properties

        protected Canvas Surface
        {
            get
            {
                return surface;
            }

            // The surface only gates the subscription, because the handlers are attached to the
            // control itself. Completion goes through AddHandler with handledEventsToo true, so a
            // release that a child already handled still arrives here with e.Handled set.
            set
            {
                if (surface != null)
                {
                    this.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(this.SurfaceManipulationStarted);
                    this.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(this.SurfaceManipulationDelta);
                    this.RemoveHandler(Canvas.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(this.SurfaceManipulationCompleted));
                }

                this.surface = value;

                if (surface != null)
                {
                    this.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(this.SurfaceManipulationStarted);
                    this.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(this.SurfaceManipulationDelta);
                    this.AddHandler(Canvas.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(this.SurfaceManipulationCompleted), true);
                }
            }
        }

        protected StackPanel ItemsPanel
        {
            get
            {
                return itemsPanel;
            }

            // Resizing the items panel, for example when menu content changes width, must also
            // refresh the snap points.
            set
            {
                if (itemsPanel != null)
                {
                    itemsPanel.SizeChanged -= this.OnSizeChanged;
                }

                this.itemsPanel = value;

                if (itemsPanel != null)
                {
                    itemsPanel.SizeChanged += this.OnSizeChanged;
                }
            }
        }

        protected TranslateTransform Transform
        {
            get
            {
                return this.transform;
            }

            // Each new transform gets its own storyboard animating its X over 250 ms with
            // exponential easing, and that storyboard's completion returns the state to Idle.
            set
            {
                if (this.transform != null)
                {
                    storyboard = null;
                    animation = null;
                }

                this.transform = value;

                if (this.transform != null)
                {
                    storyboard = new Storyboard();
                    animation = new DoubleAnimation();

                    storyboard.Children.Add(animation);
                    Storyboard.SetTarget(animation, transform);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("X"));

                    animation.Duration = new Duration(TimeSpan.FromMilliseconds(250));
                    animation.EasingFunction = new ExponentialEase();

                    storyboard.Completed += this.StoryboardCompleted;
                }
            }
        }

        protected FrameworkElement LeftPart
        {
            get
            {
                return leftPart;
            }

            // While a part is set, this attaches OnSizeChanged to the control's own SizeChanged,
            // not to the part's; CenterPart and RightPart do the same.
            set
            {
                if (leftPart != null)
                {
                    this.SizeChanged -= this.OnSizeChanged;
                }

                leftPart = value;

                if (leftPart != null)
                {
                    this.SizeChanged += this.OnSizeChanged;
                }
            }
        }

        protected FrameworkElement CenterPart
        {
            get
            {
                return centerPart;
            }
            set
            {
                if (centerPart != null)
                {
                    this.SizeChanged -= this.OnSizeChanged;
                }

                centerPart = value;

                if (centerPart != null)
                {
                    this.SizeChanged += this.OnSizeChanged;
                }
            }
        }

        protected FrameworkElement RightPart
        {
            get
            {
                return rightPart;
            }

            set
            {
                if (rightPart != null)
                {
                    this.SizeChanged -= this.OnSizeChanged;
                }

                rightPart = value;

                if (rightPart != null)
                {
                    this.SizeChanged += this.OnSizeChanged;
                }
            }
        }

        protected Button LeftButton
        {
            get
            {
                return leftButton;
            }

            set
            {
                if (leftButton != null)
                {
                    leftButton.Click -= this.OnLeftButtonClick;
                }

                leftButton = value;

                if (leftButton != null)
                {
                    leftButton.Click += this.OnLeftButtonClick;
                }
            }
        }

        /// <summary>
        /// Its Rotation is saved and restored around the Reset state in SetPosition;
        /// RightButtonTransform is treated the same way.
        /// </summary>
        protected CompositeTransform LeftButtonTransform
        {
            get;
            set;
        }

        protected Button RightButton
        {
            get
            {
                return rightButton;
            }

            set
            {
                if (rightButton != null)
                {
                    rightButton.Click -= this.OnRightButtonClick;
                }

                rightButton = value;

                if (rightButton != null)
                {
                    rightButton.Click += this.OnRightButtonClick;
                }
            }
        }

        protected CompositeTransform RightButtonTransform
        {
            get;
            set;
        }

        #endregion Protected Properties

        #region Private Properties

        private ContentPresenter MainContentPart { get; set; }

        private ContentPresenter LeftContentPart { get; set; }

        private ContentPresenter RightContentPart { get; set; }

        private ManipulationState State
        {
            get
            {
                return this.state;
            }

            set
            {
                if (state != value)
                {
                    state = value;
                }
            }
        }

        #endregion Private Properties

        #region Public Methods and Operators

        /// <summary>
        /// Sizes the centre panel for the page orientation. It is 480 wide in any orientation whose
        /// name starts with Portrait; otherwise its width is the root frame's ActualHeight minus 72
        /// for a visible application bar and 72 more for a visible, fully opaque system tray. An
        /// ActualHeight of 800 with both showing gives 656.
        /// </summary>
        public void UpdateOrientation(PageOrientation orientation)
        {
            if (this.CenterPart != null)
            {
                if (orientation.ToString().StartsWith("Portrait"))
                {
                  
                    CenterPart.Width = 480; 
                    CenterPart.Margin = new Thickness(0);
                }
                else
                {
                    // When the root frame is not showing a BasePage, delta stays 0 and the
                    // existing margin is left unchanged.
                    var delta = 0.0;
                    if (((Frame)ServiceLocator.RootFrame).Content is BasePage)
                    {
                        var page = ((Frame)ServiceLocator.RootFrame).Content as BasePage;
                        if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
                            delta += 72;
                        if (SystemTray.GetIsVisible(page) && SystemTray.GetOpacity(page) == 1)
                            delta += 72;

                        // In LandscapeRight with a visible application bar the centre gets a 72
                        // pixel left margin; in every other landscape case on a BasePage the
                        // margin is cleared.
                        if (orientation == PageOrientation.LandscapeRight && page.ApplicationBar!=null && page.ApplicationBar.IsVisible)
                        {
                            centerPart.Margin = new Thickness(72, 0, 0, 0);
                        }
                        else
                        {
                            centerPart.Margin = new Thickness(0);
                        }
                    }

                    CenterPart.Width = ServiceLocator.RootFrame.ActualHeight - delta;
                }
            }
        }

        /// <summary>
        /// Public entry for moving the drawer, and it always animates. HideMainContent fires first
        /// so listeners can react before the transition begins; suppressEvent skips
        /// PositionChanged.
        /// </summary>
        public void SetDrawerPosition(Position position, bool hideMainContent = false,bool suppressEvent = false)
        {
            if (hideMainContent && this.HideMainContent!=null)
            {
                this.HideMainContent(this, EventArgs.Empty);
            }

            this.SetPosition(position, true, suppressEvent);
        }
        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Resolves the named template parts. Any of them may be missing except the first visual
        /// child, whose first visual state group is indexed directly and so must exist. Transform
        /// and both button transforms fall back to new instances, so later code can read and write
        /// them without null checks. Assigning parts and buttons through their properties wires
        /// their event handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.Surface = this.GetTemplateChild("Surface") as Canvas;
            this.ItemsPanel = this.GetTemplateChild("ItemsPanel") as StackPanel;

            this.Transform = this.GetTemplateChild("Transform") as TranslateTransform ?? new TranslateTransform();

            this.LeftPart = this.GetTemplateChild("Left") as FrameworkElement;
            this.CloseLeftDrawerPart = this.GetTemplateChild("CloseLeftDrawer") as UIElement;
            if (this.CloseLeftDrawerPart != null)
            {
                this.CloseLeftDrawerPart.Tap += CloseLeftDrawerPart_Tap;
            }
            this.CenterPart = this.GetTemplateChild("Center") as FrameworkElement;
            this.RightPart = this.GetTemplateChild("Right") as FrameworkElement;
            this.CloseRightDrawerPart = this.GetTemplateChild("CloseRightDrawer") as UIElement;
            if (this.CloseRightDrawerPart != null)
            {
                this.CloseRightDrawerPart.Tap += CloseRightDrawerPart_Tap;
            }

            this.LeftButton = this.GetTemplateChild("LeftButton") as Button;
            this.LeftButtonTransform = this.GetTemplateChild("LeftButtonTransform") as CompositeTransform ?? new CompositeTransform();
            this.RightButton = this.GetTemplateChild("RightButton") as Button;
            this.RightButtonTransform = this.GetTemplateChild("RightButtonTransform") as CompositeTransform ?? new CompositeTransform();

            // The first group on the template root marks Animating while a transition runs and
            // Idle when it lands, except for Reset.
            var states = VisualStateManager.GetVisualStateGroups(VisualTreeHelper.GetChild(this, 0) as FrameworkElement);
            ((VisualStateGroup)states[0]).CurrentStateChanging += this.DrawerCurrentStateChanging;
            ((VisualStateGroup)states[0]).CurrentStateChanged += this.DrawerCurrentStateChanged;

            this.LeftContentPart = this.GetTemplateChild("LeftContent") as ContentPresenter;
            this.MainContentPart = this.GetTemplateChild("MainContent") as ContentPresenter;
            this.RightContentPart = this.GetTemplateChild("RightContent") as ContentPresenter;

            // Looked up on the Surface element rather than the template root; if the storyboard is
            // absent, Centered is never raised.
            var storyboard = this.GetStoryboard("PositionStates", "Home");

            if (storyboard != null)
            {
                storyboard.Completed += this.CenterStoryboardCompleted;
            }
        }

        /// <summary>
        /// Moves the content by deltaX and clamps X to the range -maxWidth to 0, so the outer edges
        /// of the two menus are the limits. With X at -390, maxWidth 800 and deltaX 30, X becomes
        /// -360; with X at -790 and deltaX -30 it stops at -800.
        /// </summary>
        private void Pan(int deltaX)
        {
            double newPosition = this.Transform.X + deltaX;

            if (newPosition > 0)
            {
                newPosition = 0;
            }
            else if (newPosition < -this.maxWidth)
            {
                newPosition = -this.maxWidth;
            }

            Transform.X = newPosition;
        }

        /// <summary>
        /// Runs after a release that was not a flick. If X already equals the nearest snap point it
        /// only goes Idle; otherwise it animates there through SetPosition, relying on snapPoints
        /// being indexed like Position.
        /// </summary>
        private void SnapIfRequired()
        {
            var value = Transform.X;
            int value2 = GetClosestSnapPointIndex(value);

            if (value == snapPoints[value2])
            {
                State = ManipulationState.Idle;
            }
            else
            {
                this.SetPosition((Position)value2);
            }
        }

        /// <summary>
        /// Returns the index of the snap point closest to x, and ties go to the lower index because
        /// the comparison is strict. With snap points 0, -400 and -800 and x = -250, the distances
        /// are 250, 150 and 550, so index 1 (Home) wins.
        /// </summary>
        private int GetClosestSnapPointIndex(double x)
        {
            var delta = double.MaxValue;
            var foundIndex = -1;

            for (int idx = 0; idx < this.snapPoints.Length; idx++)
            {
                double tmp = Math.Abs(x - this.snapPoints[idx]);

                if (tmp < delta)
                {
                    delta = tmp;
                    foundIndex = idx;
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// Steps at most one position in the flick's direction, clamped at either end. The index is
        /// nudged by the sign of the velocity, with negative velocity moving toward RightMenu, then
        /// shifted down by one so Home maps to 0. From Home (1) with p &lt; 0 it goes to 2, then 1,
        /// which is above 0, so RightMenu results. From LeftMenu (0) with p &gt; 0 it goes to -1,
        /// then -2, so the drawer stays at LeftMenu. A zero velocity keeps the current position.
        /// </summary>
        private void OnFlick(double p)
        {
            int position = (int)this.position;
            if (p < 0)
            {
                position++;
            }
            if (p > 0)
            {
                position--;
            }
            position--;

            if (position < 0)
            {
                this.SetPosition(Position.LeftMenu);
            }
            else if (position > 0)
            {
                this.SetPosition(Position.RightMenu);
            }
            else
            {
                this.SetPosition(Position.Home);
            }
        }

        /// <summary>
        /// Sets the main content's opacity back to 1 when the control is unloaded.
        /// </summary>
        void DrawerUnloaded(object sender, RoutedEventArgs e)
        {
            if (MainContentPart != null)
            {
                MainContentPart.Opacity = 1;
            }
        }
        #endregion Methods

        #region Event Handling

        /// <summary>
        /// Every manipulation handler uses the same guard: the drawer must be enabled, and either
        /// manipulation is allowed or a menu is open.
        /// </summary>
        private void SurfaceManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (IsDrawerEnabled && (!disableManipulation || this.position != Position.Home))
            {
                this.State = ManipulationState.Manipulating;
            }
        }

        private void SurfaceManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (IsDrawerEnabled && (!disableManipulation || this.position != Position.Home))
            {
                // Stopping the storyboard lets a drag interrupt an animation. X is read first and
                // written back so the content stays where the animation had taken it instead of
                // jumping to the transform's base value.
                var position = this.Transform.X;

                this.storyboard.Stop();
                this.Transform.X = position;

                double xDelta = e.DeltaManipulation.Translation.X;
                Control c = sender as Control;
                var img = e.ManipulationContainer as Image;

                // Direction is reversed only when the sender is a Control whose FlowDirection is
                // RightToLeft and the manipulation container is an Image.
                if (c != null && img != null)
                {
                    if (c.FlowDirection == FlowDirection.RightToLeft)
                    {
                        xDelta *= -1;
                    }
                }

                // Deltas are rounded to whole pixels before panning.
                Pan((int)Math.Round(xDelta));
            }
        }

        /// <summary>
        /// Releases already handled by a child never flick: they snap, or, if an animation is
        /// running, they only reset the state to Idle. Unhandled releases flick when the gesture is
        /// inertial and mostly horizontal; otherwise they snap unless an animation is running.
        /// </summary>
        private void SurfaceManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (IsDrawerEnabled && (!disableManipulation || this.position != Position.Home))
            {
                if (e.Handled)
                {
                    if (this.State != ManipulationState.Animating)
                    {
                        this.SnapIfRequired();
                    }
                    else
                    {
                        this.State = ManipulationState.Idle;
                    }
                }
                else
                {
                    if (e.IsInertial)
                    {
                        var pt = e.FinalVelocities.LinearVelocity;
                        // A flick counts only when the horizontal speed exceeds the vertical
                        // speed; otherwise the release falls through to snapping.
                        if (Math.Abs(pt.X) > Math.Abs(e.FinalVelocities.LinearVelocity.Y))
                        {
                            double xVelocity = e.FinalVelocities.LinearVelocity.X;
                            Control c = sender as Control;
                            var img = e.ManipulationContainer as Image;

                            if (c != null && img != null)
                            {
                                if (c.FlowDirection == FlowDirection.RightToLeft)
                                {
                                    xVelocity *= -1;
                                }
                            }

                            this.OnFlick(xVelocity);
                            return;
                        }
                    }

                    if (this.State != ManipulationState.Animating)
                    {
                        this.SnapIfRequired();
                    }
                }
            }
        }

        private void StoryboardCompleted(object sender, EventArgs e)
        {
            this.State = ManipulationState.Idle;
        }

        /// <summary>
        /// Toggles the left menu: a click while it is open returns Home, and any other click opens
        /// it, whether the drawer is at Home or at the right menu.
        /// </summary>
        private void OnLeftButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.position == Position.LeftMenu)
            {
                this.SetPosition(Position.Home);
            }
            else
            {
                this.SetPosition(Position.LeftMenu);
            }
        }

        /// <summary>
        /// Mirror of the left button for the right menu.
        /// </summary>
        private void OnRightButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.position == Position.RightMenu)
            {
                this.SetPosition(Position.Home);
            }
            else
            {
                this.SetPosition(Position.RightMenu);
            }
        }

        /// <summary>
        /// Recomputes the three snap offsets from the current widths. For an items panel 1280 wide
        /// with a 400 wide left part in a 480 wide control, maxWidth is 800 and the snap points are
        /// 0, -400 and -800. It also stretches the items panel to the control's height and clips
        /// the surface to the control's bounds.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.totalWidth = this.ItemsPanel != null ? this.ItemsPanel.ActualWidth : 0;
            this.leftWidth = this.LeftPart != null ? this.LeftPart.ActualWidth : 0;

            this.maxWidth = this.totalWidth - this.ActualWidth;
            this.snapPoints[0] = 0;
            this.snapPoints[1] = -this.leftWidth;
            this.snapPoints[2] = -(this.totalWidth - this.ActualWidth);

            this.itemsPanel.Height = this.ActualHeight;

            Surface.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, ActualWidth, ActualHeight)
            };
        }

        /// <summary>
        /// Detaches itself so the initial Home placement happens once, without animation but with
        /// PositionChanged.
        /// </summary>
        private void OnFirstLayoutUpdated(object sender, EventArgs e)
        {
            this.LayoutUpdated -= this.OnFirstLayoutUpdated;

            this.SetPosition(Position.Home, false);
        }

        private void CenterStoryboardCompleted(object sender, EventArgs e)
        {
            if (this.Centered != null)
            {
                this.Centered(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A finished transition returns the state to Idle, which SurfaceManipulationCompleted
        /// reads when deciding whether to snap.
        /// </summary>
        private void DrawerCurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState.Name == "Reset")
            {
                return; // so we don't change state to animating when it applies again once we clicked a tile
            }

            this.State = ManipulationState.Idle;
        }

        private void DrawerCurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState.Name == "Reset")
            {
                return; // so we don't change state to animating when it applies again once we clicked a tile
            }

            this.State = ManipulationState.Animating;
        }

        /// <summary>
        /// Central move routine used by the buttons, close taps, snapping, flicks and
        /// SetDrawerPosition.
        /// </summary>
        private void SetPosition(Position position, bool animate = true, bool suppressEvent = false)
        {
            this.position = position;

            if (animate)
            {
                this.State = ManipulationState.Animating;
            }

            double x = this.Transform.X;
            double lbRotation = this.LeftButtonTransform.Rotation;
            double rbRotation = this.RightButtonTransform.Rotation;

            // Going through Reset makes the next GoToState rerun the target state even when it is
            // the current one, such as snapping back to Home after a short drag. Reset may change
            // X and the button rotations, so the saved values are written back and the transition
            // starts from where the content is now.
            VisualStateManager.GoToState(this, "Reset", false);

            this.Transform.X = x;
            this.LeftButtonTransform.Rotation = lbRotation;
            this.RightButtonTransform.Rotation = rbRotation;

            VisualStateManager.GoToState(this, this.position.ToString(), animate);

            // Only the panel for the new position, and that panel's close area, receive input.
            if (LeftContentPart != null)
            {
                LeftContentPart.IsHitTestVisible = (position == Position.LeftMenu);
            }
            if (CloseLeftDrawerPart != null)
            {
                CloseLeftDrawerPart.IsHitTestVisible = (position == Position.LeftMenu);
            }

            if (MainContentPart != null)
            {
                MainContentPart.IsHitTestVisible = (position == Position.Home);
            }

            if (RightContentPart != null)
            {
                RightContentPart.IsHitTestVisible = (position == Position.RightMenu);
            }
            if (CloseRightDrawerPart != null)
            {
                CloseRightDrawerPart.IsHitTestVisible = (position == Position.RightMenu);
            }
            if (!suppressEvent && this.PositionChanged != null)
            {
                this.PositionChanged(this, new PositionEventArgs { Position = position });
            }
        }

        /// <summary>
        /// Searches the visual state groups declared on the Surface part by group name and state
        /// name; returns null when the part, group or state is absent.
        /// </summary>
        private Storyboard GetStoryboard(string visualStateGroupName, string visualStateName)
        {
            var surface = this.GetTemplateChild("Surface") as FrameworkElement;

            if (surface != null)
            {
                foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(surface))
                {
                    if (group.Name == visualStateGroupName)
                    {
                        foreach (VisualState state in group.States)
                        {
                            if (state.Name == visualStateName)
                            {
                                return state.Storyboard;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tapping either close area animates back to Home.
        /// </summary>
        private void CloseRightDrawerPart_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            SetPosition(Position.Home);
        }

        private void CloseLeftDrawerPart_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            SetPosition(Position.Home);
        }
        #endregion Event Handling
    }
}
