/*
 * Base for page-transition animators that wrap a Storyboard, point its animations at page elements
 * and run a caller's callback once the storyboard finishes. Subclasses assign Storyboard and
 * RootElement before Begin is called. Begin subscribes to Completed and OnCompleted unsubscribes,
 * so each run fires its completion action at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using Facebook.Common.UI.Views;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public abstract class AnimatorHelperBase
    {
        private Action oneTimeAction;

        public FrameworkElement RootElement { get; set; }

        public Storyboard Storyboard { get; set; }

        public virtual void Begin(PhoneApplicationPage page, Action completionAction)
        {
            // Stopping, starting and seeking to zero restarts the storyboard from its first frame,
            // even if it was already running.
            Storyboard.Stop();
            Storyboard.Begin();
            Storyboard.SeekAlignedToLastTick(TimeSpan.Zero);
            Storyboard.Completed += OnCompleted;
            oneTimeAction = completionAction;
        }

        public void SetTarget(FrameworkElement target)
        {
            foreach (var animation in Storyboard.Children)
                Storyboard.SetTarget(animation, target);
        }

        /// <summary>
        /// Animations are matched by their Storyboard.TargetName against the dictionary keys; an
        /// animation whose name matches no key keeps its current target.
        /// </summary>
        public void SetTargets(Dictionary<string, FrameworkElement> targets, Storyboard sb)
        {
            foreach (var kvp in targets)
            {
                var children = sb.Children.Where(t => Storyboard.GetTargetName(t) == kvp.Key);
                foreach (var a in children)
                {
                    Storyboard.SetTarget(a, kvp.Value);
                }
            }
        }

        public void SetTargets(Dictionary<string, FrameworkElement> targets)
        {
            SetTargets(targets, Storyboard);
        }

        public virtual void Undo(PhoneApplicationPage page)
        {
            if (Storyboard != null)
            {
                Storyboard.Stop();
            }
        }

        /// <summary>
        /// The field is cleared before the call, so this run's action is not invoked twice.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            Storyboard.Completed -= OnCompleted;
            var action = oneTimeAction;
            if (action != null)
            {
                oneTimeAction = null;
                action();
            }
        }
    }
}
