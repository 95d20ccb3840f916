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
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public enum FillBehavior { HoldEnd, Stop }

    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        public double Ease(double normalizedTime)
        {
            return normalizedTime;
        }
    }

    public sealed class ExponentialEase : EasingFunctionBase
    {
        public double Exponent { get; set; } = 2.0;
    }

    public sealed class BackEase : EasingFunctionBase
    {
        public double Amplitude { get; set; } = 1.0;
    }

    public sealed class CubicEase : EasingFunctionBase
    {
    }

    public sealed class QuadraticEase : EasingFunctionBase
    {
    }

    public sealed class QuarticEase : EasingFunctionBase
    {
    }

    public sealed class QuinticEase : EasingFunctionBase
    {
    }

    public sealed class SineEase : EasingFunctionBase
    {
    }

    public sealed class CircleEase : EasingFunctionBase
    {
    }

    public sealed class PowerEase : EasingFunctionBase
    {
        public double Power { get; set; } = 2.0;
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
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public bool AutoReverse { get; set; }
        public FillBehavior FillBehavior { get; set; }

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

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleAnimationUsingKeyFrames()
        {
            KeyFrames = new List<DoubleKeyFrame>();
        }

        public IList<DoubleKeyFrame> KeyFrames { get; private set; }

        internal override object EndValue
        {
            get { return KeyFrames.Count == 0 ? null : (object)KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; }
        }
    }

    [ContentProperty("Value")]
    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        public ObjectAnimationUsingKeyFrames()
        {
            KeyFrames = new List<ObjectKeyFrame>();
        }

        public IList<ObjectKeyFrame> KeyFrames { get; private set; }

        internal override object EndValue
        {
            get { return KeyFrames.Count == 0 ? null : KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; }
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
            generation++;
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public void Seek(TimeSpan offset)
        {
        }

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
