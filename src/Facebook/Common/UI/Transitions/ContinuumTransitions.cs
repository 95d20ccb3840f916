/*
 * Defines the continuum animators. Each loads its storyboard from XAML, finds the page's
 * AnimationContext and the moving text element, and binds them to the storyboard animations named
 * LayoutRoot and ContinuumElement before handing off to the base Begin. Forward-in finds the
 * destination title TextBlock and stores it on the page as ContinuumTextTarget; backward-out
 * reuses that stored target unless it finds one again inside a Pivot. Undo on the shared base
 * returns both elements to fully visible and untranslated.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Facebook.Common.UI.Extensions;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class ContinuumAnimator : AnimatorHelperBase
    {
        public string ContinuumText { get; set; }

        public override void Undo(PhoneApplicationPage page)
        {
            // Any exception during the reset is swallowed, so Undo never throws to its caller.
            try
            {
                base.Undo(page);
                (page as AnimatedBasePage).AnimationContext.Opacity = 1;
                (page as AnimatedBasePage).AnimationContext.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateY = 0;
                RootElement.Opacity = 1;
                RootElement.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateX = 0;
                RootElement.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix).TranslateY = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetTransform is called in CreateOrAddAndIgnoreMatrix mode only for its effect of making
        /// a CompositeTransform available on the element; the returned value is discarded.
        /// </summary>
        protected void PrepareElement(UIElement element)
        {
            element.GetTransform<CompositeTransform>(TransformCreationMode.CreateOrAddAndIgnoreMatrix);
        }

    }

    public class ContinuumForwardInAnimator : ContinuumAnimator
    {
        public ContinuumForwardInAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.ContinuumForwardInStoryboard) as Storyboard;
        }

        public bool SuppressCapitalize { get; set; }

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            Storyboard.Stop();

            var p = page as AnimatedBasePage;

            // The first TextBlock found among the visual descendants becomes the title to animate.
            // A context that is neither a Pivot nor a Grid keeps whatever ContinuumTextTarget the
            // page already had.
            if (p.AnimationContext is Pivot)
            {
                p.ContinuumTextTarget = (p.AnimationContext as Pivot).GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
            }
            else if (p.AnimationContext is Grid)
            {
                p.ContinuumTextTarget = (p.AnimationContext as Grid).GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
            }
            
            // Fills the title only when it is empty or a single space. For example, ContinuumText
            // "photos" becomes "PHOTOS" unless SuppressCapitalize is set.
            if (string.IsNullOrEmpty(p.ContinuumTextTarget.Text) || p.ContinuumTextTarget.Text == " ")
            {
                if (ContinuumText != null)
                {
                    p.ContinuumTextTarget.Text = SuppressCapitalize ? ContinuumText : ContinuumText.ToUpper();    
                }
            }

            RootElement = p.ContinuumTextTarget;

            PrepareElement(RootElement);
            PrepareElement(p.AnimationContext);

            // The keys must equal the TargetName values in the loaded storyboard, because
            // SetTargets matches animations by those names.
            var targets = new System.Collections.Generic.Dictionary<string, FrameworkElement>();     
            targets.Add("LayoutRoot", p.AnimationContext);
            targets.Add("ContinuumElement", RootElement);
            SetTargets(targets);

            base.Begin(page, completionAction);
        }
    }

    public class ContinuumBackwardOutAnimator : ContinuumAnimator
    {
        public ContinuumBackwardOutAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.ContinuumBackwardOutStoryboard) as Storyboard;
        }

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            Storyboard.Stop();

            var p = page as AnimatedBasePage;

            // Only a Pivot context is searched again; for any other context the
            // ContinuumTextTarget already stored on the page is used.
            if (p.AnimationContext is Pivot)
            {
                p.ContinuumTextTarget = (p.AnimationContext as Pivot).GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
            }

            RootElement = p.ContinuumTextTarget;

            PrepareElement(RootElement);
            PrepareElement(p.AnimationContext);

            var targets = new System.Collections.Generic.Dictionary<string, FrameworkElement>();
            targets.Add("LayoutRoot", p.AnimationContext);
            targets.Add("ContinuumElement", RootElement);
            SetTargets(targets);

            base.Begin(page, completionAction);
        }
    }

    public class ContinuumBackwardInAnimator : ContinuumAnimator
    {
        public ContinuumBackwardInAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.ContinuumBackwardInStoryboard) as Storyboard;
        }

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            Storyboard.Stop();

            var p = page as AnimatedBasePage;

            // RootElement here is the element the transition was created with, so the originating
            // element on the page being returned to is the one animated.
            PrepareElement(RootElement);
            PrepareElement(p.AnimationContext);

            var targets = new System.Collections.Generic.Dictionary<string, FrameworkElement>();
            targets.Add("LayoutRoot", p.AnimationContext);
            targets.Add("ContinuumElement", RootElement);
            SetTargets(targets);

            base.Begin(page, completionAction);
        }
    }
}
