/*
 * Transition that slides pages on every leg: up when a page is shown, forward or back, and down
 * when it is left. Only forward arrival hides the AnimationContext first; backward arrival leaves
 * it as it is.
 */
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{

    public class PhotoSlideTransition : ITransition
    {
        #region ITransition Members
        public AnimatorHelperBase BackwardInStoryboard
        {
            get { return new SlideUpAnimator(); }
        }

        public AnimatorHelperBase BackwardOutStoryboard
        {
            get { return new PhotoSlideDownAnimator(); }
        }

        public AnimatorHelperBase ForwardInStoryboard
        {
            get { return new SlideUpAnimator(); }
        }

        public AnimatorHelperBase ForwardOutStoryboard
        {
            get { return new SlideDownAnimator(); }
        }

        public void OnBackwardNavigatedTo(PhoneApplicationPage page)
        {
        }

        public void OnForwardNavigatedTo(PhoneApplicationPage page)
        {
            ((Views.AnimatedBasePage)page).AnimationContext.Opacity = 0;
        }
        #endregion
    }
}
