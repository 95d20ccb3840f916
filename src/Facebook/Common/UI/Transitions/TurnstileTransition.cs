/*
 * Supplies a new TurnstileAnimator for each navigation direction, each built from the matching
 * turnstile storyboard, so no storyboard instance is shared between transitions.
 */
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    /// <summary>
    /// Swings the whole page in and out, in all four navigation directions.
    /// </summary>
    public class TurnstileTransition : ITransition
    {
        #region ITransition Members

        public AnimatorHelperBase BackwardInStoryboard
        {
            get { return new TurnstileAnimator(Storyboards.TurnstileBackwardInStoryboard); }
        }

        public AnimatorHelperBase BackwardOutStoryboard
        {
            get { return new TurnstileAnimator(Storyboards.TurnstileBackwardOutStoryboard); }
        }

        public AnimatorHelperBase ForwardInStoryboard
        {
            get { return new TurnstileAnimator(Storyboards.TurnstileForwardInStoryboard); }
        }

        public AnimatorHelperBase ForwardOutStoryboard
        {
            get { return new TurnstileAnimator(Storyboards.TurnstileForwardOutStoryboard); }
        }

        /// <summary>
        /// The page's AnimationContext is hidden on arrival; the in storyboards set opacity back to
        /// 1 when they start, so the page stays hidden until its animation runs.
        /// </summary>
        public void OnBackwardNavigatedTo(PhoneApplicationPage page)
        {
            ((Views.AnimatedBasePage)page).AnimationContext.Opacity = 0;
        }

        /// <summary>
        /// Forward arrivals are hidden the same way as backward ones.
        /// </summary>
        public void OnForwardNavigatedTo(PhoneApplicationPage page)
        {
            ((Views.AnimatedBasePage)page).AnimationContext.Opacity = 0;
        }

        #endregion
    }
}
