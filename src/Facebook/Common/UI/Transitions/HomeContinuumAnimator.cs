/*
 * Runs the continuum transition for a home page with a header and panorama chrome. Begin points
 * the inherited Storyboard at LayoutRoot, HeaderTitle and a continuum element. In the forward-out
 * case that element is a bitmap snapshot of RootElement floated in a Popup, and a second header
 * storyboard, parsed from XAML, shrinks the header background and slides the small header into
 * place. Completed handlers close the popup and collapse the header elements afterwards. Undo puts
 * opacities, visibilities and translations back to their resting values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Facebook.Common.UI.Extensions;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class HomeContinuumAnimator : AnimatorHelperBase
    {
        /// <summary>
        /// Runs beside the main storyboard. HeaderBackground turns fully opaque at once, then its
        /// ScaleY falls from 1 to 0.285 over 0.4 s with an exponential ease-out. Over the same 0.4
        /// s, SmallHeader's TranslateY eases to 0 with a small BackEase overshoot. Each TargetName
        /// must match a key passed to SetTargets in GetHeaderOutStoryboard.
        /// </summary>
        internal static readonly string HomeContinuumForwardOutHeaderStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""HeaderBackground""/>
            <DoubleAnimationUsingKeyFrames Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.ScaleY)"" Storyboard.TargetName=""HeaderBackground"">
                <EasingDoubleKeyFrame KeyTime=""0"" Value=""1""/>
                <EasingDoubleKeyFrame KeyTime=""0:0:0.4"" Value="".285"">
                    <EasingDoubleKeyFrame.EasingFunction>
                        <ExponentialEase EasingMode=""EaseOut"" Exponent=""3""/>
                    </EasingDoubleKeyFrame.EasingFunction>
                </EasingDoubleKeyFrame>
            </DoubleAnimationUsingKeyFrames>
            <DoubleAnimation Duration=""0:0:0.4"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""SmallHeader"">
                <DoubleAnimation.EasingFunction>
                    <BackEase Amplitude="".3"" EasingMode=""EaseOut""/>
                </DoubleAnimation.EasingFunction>
            </DoubleAnimation>
        </Storyboard>";

        /// <summary>
        /// Built on the first forward-out Begin and reused afterwards, so its Completed handler is
        /// attached only once.
        /// </summary>
        private Storyboard headerOutSb;
        private Popup popup;

        public FrameworkElement HeaderBackground { get; set; }

        public FrameworkElement HeaderTitle { get; set; }

        public FrameworkElement LayoutRoot { get; set; }
        
        #region Properties

        public FrameworkElement PanoChrome { get; set; }

        public FrameworkElement SmallHeader { get; set; }
        #endregion
        
        #region IAnimatorHelper Methods

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            Storyboard.Stop();

            PrepareElement(LayoutRoot);

            // Only a HomeContinuumForwardOutAnimator takes the snapshot path; every other instance
            // animates RootElement itself.
            if (this is HomeContinuumForwardOutAnimator)
            {
                // Take a snapshot of the elements that translate while everything else is still visible
                var background = new WriteableBitmap(RootElement, null);
                background.Invalidate();

                var snapShot = new Image {Source = background, Stretch = Stretch.None};
                var frame = Application.Current.RootVisual as PhoneApplicationFrame;
                popup = new Popup();
                var popupCanvas = new Canvas {Width = frame.ActualWidth, Height = frame.ActualHeight};

                // Finds RootElement's top-left corner in frame coordinates. If it sits 40 px from
                // the left and 200 px from the top of the frame, location is (40, 200), and the
                // snapshot is placed there, exactly over the live element.
                GeneralTransform transform = RootElement.TransformToVisual(frame);
                Point location = transform.Transform(new Point(0, 0));

                popupCanvas.Children.Add(snapShot);
                PrepareElement(snapShot);

                Canvas.SetLeft(snapShot, location.X);
                Canvas.SetTop(snapShot, location.Y);

                popup.Child = popupCanvas;

                // Hides the live element so only the snapshot, drawn at the same spot, is seen;
                // Undo sets this opacity back to 1.
                RootElement.Opacity = 0;
                popup.IsOpen = true;

                if (headerOutSb == null)
                {
                    headerOutSb = GetHeaderOutStoryboard();
                    headerOutSb.Completed += OnHeaderSBCompleted;
                }

                // Attached on every forward-out Begin, and the handler removes itself, so each run
                // closes its own popup once.
                Storyboard.Completed += OnContinuumForwardOutStoryboardCompleted;

                var dict = new Dictionary<string, FrameworkElement>
                                    {
                                        {"LayoutRoot", LayoutRoot},
                                        {"HeaderTitle", HeaderTitle},
                                        {"ContinuumElement", snapShot}
                                    };
                SetTargets(dict);
                HeaderBackground.Visibility = Visibility.Visible;
                SmallHeader.Visibility = Visibility.Visible;
                headerOutSb.Begin();
            }
            else
            {
                PrepareElement(RootElement);
                var dict = new Dictionary<string, FrameworkElement>
                                    {
                                        {"LayoutRoot", LayoutRoot},
                                        {"HeaderTitle", HeaderTitle},
                                        {"ContinuumElement", RootElement}
                                    };
                SetTargets(dict);
            }

            base.Begin(page, completionAction);
        }

        /// <summary>
        /// Resets what the transitions change: base state first, then the AnimationContext opacity
        /// that the navigated-to hooks set to 0, then opacity, visibility and translations of the
        /// named elements. If any step throws, the later resets are skipped and the exception is
        /// swallowed.
        /// </summary>
        public override void Undo(PhoneApplicationPage page)
        {
            try
            {
                base.Undo(page);

                ((AnimatedBasePage)page).AnimationContext.Opacity = 1;

                LayoutRoot.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateY = 0;
                LayoutRoot.Opacity = 1;

                RootElement.Opacity = 1;
                RootElement.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateX = 0;
                RootElement.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateY = 0;

                PanoChrome.Opacity = 1;
                PanoChrome.Visibility = Visibility.Visible;
                PanoChrome.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateY = 0;

                HeaderTitle.Opacity = 1;
                HeaderTitle.Visibility = Visibility.Visible;
                HeaderTitle.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateY = 0;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Ensures the element has a CompositeTransform, since the storyboards animate
        /// CompositeTransform properties. Null is ignored, and the returned transform is discarded.
        /// </summary>
        private static void PrepareElement(UIElement element)
        {
            if (element == null)
            {
                return;
            }
            element.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix);
        }

        /// <summary>
        /// Parses a fresh storyboard and binds its two named targets to the current
        /// HeaderBackground and SmallHeader. Because the result is cached in headerOutSb, later
        /// changes to those properties are not picked up.
        /// </summary>
        private Storyboard GetHeaderOutStoryboard()
        {
            var sb = XamlReader.Load(HomeContinuumForwardOutHeaderStoryboard) as Storyboard;
            var dict = new Dictionary<string, FrameworkElement>
                                {
                                    {"HeaderBackground", HeaderBackground},
                                    {"SmallHeader", SmallHeader}
                                };
            SetTargets(dict, sb);
            return sb;
        }

        #endregion

        #region Event Handlers

        private void OnContinuumForwardOutStoryboardCompleted(object sender, EventArgs e)
        {
            Storyboard.Completed -= OnContinuumForwardOutStoryboardCompleted;
            popup.IsOpen = false;
            popup.Child = null;
            popup = null;
        }

        /// <summary>
        /// Collapses the header pieces and stops the header storyboard, which releases its animated
        /// values such as the 0.285 ScaleY.
        /// </summary>
        private void OnHeaderSBCompleted(object sender, EventArgs e)
        {
            HeaderBackground.Visibility = Visibility.Collapsed;
            SmallHeader.Visibility = Visibility.Collapsed;
            headerOutSb.Stop();
        }
        #endregion
    }
}
