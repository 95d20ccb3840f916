/*
 * Base class for the slide animators. Subclasses load a storyboard in their constructor, and Begin
 * aims it at the page's AnimationContext after making sure that element has a CompositeTransform.
 * Undo runs the base undo, then restores the AnimationContext's opacity, ignoring any exception.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Facebook.Common.UI.Extensions;
using Facebook.Common.UI.Views;
using Facebook.Localization;

namespace Facebook.Common.UI.Transitions
{
    public class SlideAnimator : AnimatorHelperBase
    {
        #region IAnimatorHelper Methods

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            RootElement = (page as AnimatedBasePage).AnimationContext;

            if (PrepareElement(RootElement))
            {
                Storyboard.Stop();
                SetTarget(RootElement);
            }
            base.Begin(page, completionAction);
        }

        public override void Undo(PhoneApplicationPage page)
        {
            try
            {
                base.Undo(page);
                ((AnimatedBasePage)page).AnimationContext.Opacity = 1;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        private bool PrepareElement(UIElement element)
        {
            // Always returns true, so Begin always stops and retargets the storyboard.
            element.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix);
            return true;
        }
    }
}
