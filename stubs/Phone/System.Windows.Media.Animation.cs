// Stand-in for the phone's System.Windows.Media.Animation types the app uses. Nothing moves on a screen: a begun
// storyboard completes at once (on the dispatcher, so handlers added right after Begin still hear Completed), and its
// animations' end values are set on their targets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public interface IEasingFunction
    {
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
    }

    public sealed class ExponentialEase : EasingFunctionBase
    {
    }

    public struct KeyTime
    {
        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime { TimeSpan = timeSpan };
        }

        public TimeSpan TimeSpan { get; private set; }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public event EventHandler Completed;

        /// <summary>The value the animation ends on, or null when it sets none.</summary>
        internal virtual object EndValue
        {
            get { return null; }
        }

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        internal override object EndValue
        {
            get { return To ?? (From.HasValue && By.HasValue ? From + By : null); }
        }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);

        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        private int generation;

        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public IList<Timeline> Children { get; private set; }

        /// <summary>The names of the XAML the storyboard came from, for Storyboard.TargetName.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        /// <summary>Completes at once: on the dispatcher the end values are set and Completed is raised, unless stopped before.</summary>
        public void Begin()
        {
            int current = ++generation;
            Dispatcher.BeginInvoke(() =>
            {
                if (current != generation)
                {
                    return;
                }
                foreach (var child in Children)
                {
                    Apply(child);
                    child.RaiseCompleted();
                }
                RaiseCompleted();
            });
        }

        public void Stop()
        {
            // This only cancels a completion still waiting on the dispatcher. End values that were
            // already set stay in place, whereas the phone's Stop returns the animated properties
            // to their own values.
            generation++;
        }

        /// <summary>
        /// This does nothing in the stub; on the phone it moves the storyboard to the given offset.
        /// </summary>
        public void SeekAlignedToLastTick(TimeSpan offset)
        {
        }

        private void Apply(Timeline child)
        {
            var value = child.EndValue;
            var target = child.GetValue(TargetProperty) as object;
            var name = GetTargetName(child);
            if (target == null && name != null && NameScope != null)
            {
                NameScope.TryGetValue(name, out target);
            }
            var path = GetTargetProperty(child);
            if (value == null || target == null || path == null)
            {
                return;
            }
            var segments = Regex.Matches(path.Path, @"\(([^)]*)\)|[^.()]+").Cast<Match>()
                .Select(m => m.Value.Trim('(', ')').Split('.').Last()).ToList();
            for (int i = 0; i < segments.Count && target != null; i++)
            {
                var property = target.GetType().GetProperty(segments[i]);
                if (property == null)
                {
                    return;
                }
                if (i < segments.Count - 1)
                {
                    target = property.GetValue(target);
                }
                else if (property.CanWrite)
                {
                    property.SetValue(target, XamlReader.ConvertValue(value, property.PropertyType));
                }
            }
        }
    }
}
