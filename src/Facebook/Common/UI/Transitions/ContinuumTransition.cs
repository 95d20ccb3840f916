/*
 * Describes one continuum navigation between pages: it holds the element that moves across the
 * transition and hands out a freshly built animator for each of the four navigation directions.
 * The forward-in animator receives only the captured text, because the destination page locates
 * its own title TextBlock; the other animators are bound to the held element. The navigated-to
 * hooks hide the page's AnimationContext so the incoming storyboard starts from invisible.
 */
using System.Windows;
using System.Windows.Controls;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class ContinuumTransition : ITransition
    {
        private readonly FrameworkElement continuumElement;
        private readonly bool suppressCaptitalize;
        /// <summary>
        /// Captures the element's text only when it is a TextBlock. For any other element
        /// ContinuumText stays null, and forward-in leaves the destination text unchanged.
        /// </summary>
        public ContinuumTransition(FrameworkElement continuumElement)
        {
            this.continuumElement = continuumElement;
            if (continuumElement is TextBlock)
            {
                ContinuumText = (continuumElement as TextBlock).Text;
            }
        }

        public ContinuumTransition(FrameworkElement continuumElement, bool suppressCapitalize)
        {
            suppressCaptitalize = suppressCapitalize;
            this.continuumElement = continuumElement;
            if (continuumElement is TextBlock)
            {
                ContinuumText = (continuumElement as TextBlock).Text;
            }
        }

        public AnimatorHelperBase BackwardInStoryboard
        {
            get {
                // Returns null when no element was given, so the caller gets no backward-in
                // animation in that case.
                if (continuumElement != null)
                {
                    return new ContinuumBackwardInAnimator {RootElement = continuumElement};
                }

                return null;
            }
        }

        public AnimatorHelperBase BackwardOutStoryboard
        {
            get { return new ContinuumBackwardOutAnimator {RootElement = continuumElement}; }
        }

        public string ContinuumText { get; set; }

        public AnimatorHelperBase ForwardInStoryboard
        {
            get { return new ContinuumForwardInAnimator {ContinuumText = this.ContinuumText, SuppressCapitalize = suppressCaptitalize}; }
        }

        public AnimatorHelperBase ForwardOutStoryboard
        {
            get { return new ContinuumForwardOutAnimator { RootElement = continuumElement}; }
        }

        public void OnBackwardNavigatedTo(PhoneApplicationPage page)
        {
            if (continuumElement != null)
            {
                ((AnimatedBasePage)page).AnimationContext.Opacity = 0;
            }
        }

        public void OnForwardNavigatedTo(PhoneApplicationPage page)
        {
            ((AnimatedBasePage)page).AnimationContext.Opacity = 0;
        }
    }
}
