/*
 * Slides the page down like SlideDownAnimator, but first gives the AnimationContext panel a white
 * background, which then slides with it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class PhotoCommentSlideDownAnimator : SlideDownAnimator
    {
        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            ((page as Views.AnimatedBasePage).AnimationContext as Panel).Background = new SolidColorBrush(Colors.White);
            base.Begin(page, completionAction);
        }
    }
}
