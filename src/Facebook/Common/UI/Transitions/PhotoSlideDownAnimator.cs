/*
 * Slide-down animator used by PhotoSlideTransition; it adds nothing to SlideDownAnimator.
 */
namespace Facebook.Common.UI.Transitions
{
    public class PhotoSlideDownAnimator : SlideDownAnimator
    {
    }
}
