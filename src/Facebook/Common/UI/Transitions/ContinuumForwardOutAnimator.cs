/*
 * Each instance loads its storyboard once. On each Begin it points the storyboard's named
 * animations at the leaving page's elements, then hands the run to the base class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    /// <summary>
    /// Moves the tapped element (RootElement) away while the leaving page's AnimationContext drops
    /// and fades out.
    /// </summary>
    public class ContinuumForwardOutAnimator : ContinuumAnimator
    {
        public ContinuumForwardOutAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.ContinuumForwardOutStoryboard) as Storyboard;
        }

        public override void Begin(PhoneApplicationPage page, Action completionAction)
        {
            Storyboard.Stop();

            // The page must be an AnimatedBasePage; otherwise p is null and the following lines
            // throw.
            var p = page as AnimatedBasePage;

            PrepareElement(RootElement);
            PrepareElement(p.AnimationContext);

            // The keys match the Storyboard.TargetName values LayoutRoot and ContinuumElement in
            // ContinuumForwardOutStoryboard.
            var targets = new Dictionary<string, FrameworkElement>();
            targets.Add("LayoutRoot", p.AnimationContext);
            targets.Add("ContinuumElement", RootElement);
            SetTargets(targets);

            base.Begin(page, completionAction);
        }
    }
}
