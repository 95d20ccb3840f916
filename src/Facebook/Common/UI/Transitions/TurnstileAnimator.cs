/*
 * Each instance loads one turnstile storyboard from XAML and plays it on the page's
 * AnimationContext, rotating it about the Y axis through a PlaneProjection.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    /// <summary>
    /// Runs one turnstile storyboard on the page's AnimationContext, which gets a PlaneProjection
    /// for the storyboard to rotate.
    /// </summary>
    public class TurnstileAnimator : AnimatorHelperBase
    {
        public TurnstileAnimator(string storyboardXaml)
        {
            Storyboard = XamlReader.Load(storyboardXaml) as Storyboard;
        }

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            RootElement = (page as AnimatedBasePage).AnimationContext;

            // The storyboards animate Projection.RotationY, so a missing projection, or one of
            // another kind, is replaced with a PlaneProjection first.
            if (!(RootElement.Projection is PlaneProjection))
            {
                RootElement.Projection = new PlaneProjection();
            }

            Storyboard.Stop();
            SetTarget(RootElement);
            base.Begin(page, completionAction);
        }

        public override void Undo(PhoneApplicationPage page)
        {
            // Any exception here is swallowed; on success AnimationContext goes back to opacity 1,
            // since the turnstile storyboards and TurnstileTransition can leave it at 0.
            try
            {
                base.Undo(page);
                ((AnimatedBasePage)page).AnimationContext.Opacity = 1;
            }
            catch (Exception)
            {
            }
        }
    }
}
