/*
 * Transition for the photo comment page: it slides up on forward arrival and slides down, on a
 * white background, when left backward. The other two legs have no animation. OnForwardNavigatedTo
 * hides the content before the slide-up begins.
 */
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class PhotoCommentSlideTransition : ITransition
    {
        #region ITransition Members

        public AnimatorHelperBase BackwardInStoryboard
        {
            get { return null; }
        }

        public AnimatorHelperBase BackwardOutStoryboard
        {
            get { return new PhotoCommentSlideDownAnimator(); }
        }

        public AnimatorHelperBase ForwardInStoryboard
        {
            get { return new SlideUpAnimator(); }
        }

        public AnimatorHelperBase ForwardOutStoryboard
        {
            get { return null; }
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
