/*
 * Builds the animator set for leaving and returning to a home page with a continuum effect. The
 * constructor keeps the page's header, layout and chrome elements, and copies nameText's text when
 * it is a TextBlock. The home page's own legs, forward-out and backward-in, use HomeContinuum
 * animators on those elements and are null when nameText is null. The other page's legs use
 * generic continuum animators that receive only the copied text. The navigated-to hooks hide the
 * page's AnimationContext before animating.
 */
using System.Windows;
using System.Windows.Controls;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class HomeContinuumTransition : ITransition
    {
        private readonly string continuumText;
        private readonly FrameworkElement headerBackground;
        private readonly FrameworkElement headerTitle;
        private readonly FrameworkElement layoutRoot;
        private readonly FrameworkElement nameText;
        private readonly FrameworkElement panoChrome;
        private readonly FrameworkElement smallHeader;

        public HomeContinuumTransition(FrameworkElement nameText, FrameworkElement layoutRoot,
                                       FrameworkElement headerTitle, FrameworkElement headerBackground,
                                       FrameworkElement smallHeader, FrameworkElement panoChrome)
        {
            this.nameText = nameText;
            this.layoutRoot = layoutRoot;
            this.headerTitle = headerTitle;
            this.headerBackground = headerBackground;
            this.smallHeader = smallHeader;
            this.panoChrome = panoChrome;
            // continuumText stays null for anything other than a TextBlock, including a null
            // nameText.
            if (nameText is TextBlock)
            {
                continuumText = (nameText as TextBlock).Text;
            }
        }

        public AnimatorHelperBase BackwardInStoryboard
        {
            get
            {
                if (nameText == null)
                {
                    return null;
                }

                // A new animator is built on each call, so no animator state carries over between
                // navigations.
                return new HomeContinuumBackwardInAnimator
                           {
                               RootElement = nameText,
                               LayoutRoot = layoutRoot,
                               HeaderBackground = headerBackground,
                               HeaderTitle = headerTitle,
                               SmallHeader = smallHeader,
                               PanoChrome = panoChrome
                           };
            }
        }

        public AnimatorHelperBase BackwardOutStoryboard
        {
            get { return new ContinuumBackwardOutAnimator { ContinuumText = continuumText }; }
        }

        public AnimatorHelperBase ForwardInStoryboard
        {
            get { return new ContinuumForwardInAnimator { ContinuumText = continuumText }; }
        }

        public AnimatorHelperBase ForwardOutStoryboard
        {
            get
            {
                if (nameText == null)
                {
                    return null;
                }

                return new HomeContinuumForwardOutAnimator
                           {
                               RootElement = nameText,
                               LayoutRoot = layoutRoot,
                               HeaderBackground = headerBackground,
                               HeaderTitle = headerTitle,
                               SmallHeader = smallHeader,
                               PanoChrome = panoChrome
                           };
            }
        }

        /// <summary>
        /// Hides the content only when a backward-in animator exists; HomeContinuumAnimator.Undo
        /// sets the opacity back to 1.
        /// </summary>
        public void OnBackwardNavigatedTo(PhoneApplicationPage page)
        {
            if (nameText != null)
                ((AnimatedBasePage) page).AnimationContext.Opacity = 0;
        }

        public void OnForwardNavigatedTo(PhoneApplicationPage page)
        {
            ((AnimatedBasePage) page).AnimationContext.Opacity = 0;
        }
    }
}
