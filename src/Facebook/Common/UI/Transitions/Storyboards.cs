/*
 * Each page transition is kept as a XAML string of double animations on TranslateX, TranslateY,
 * Opacity or PlaneProjection.RotationY. The storyboards come in mirrored pairs: an out storyboard
 * ends at the values its return partner starts from, so coming back retraces the leaving motion.
 * The translate paths only resolve on targets that carry a CompositeTransform, and the rotation
 * paths only on targets with a PlaneProjection. Out storyboards run 0.15 to 0.25 s, and in
 * storyboards mostly run 0.35 s.
 */
namespace Facebook.Common.UI.Transitions
{
    /// <summary>
    /// The XAML of the page-transition storyboards, read with XamlReader.Load by the animators.
    /// Animations named LayoutRoot, ContinuumElement and HeaderTitle are pointed at page elements
    /// through SetTargets; the slide and turnstile storyboards get one target through SetTarget.
    /// </summary>
    internal static class Storyboards
    {
        /// <summary>
        /// The element rises 150 units into place over 0.35 s while its opacity reaches 1 after 0.2
        /// s, so it is fully shown before it stops moving.
        /// </summary>
        internal static readonly string SlideUpFadeInStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.35"" From=""150"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)""/>
            <DoubleAnimation Duration=""0:0:0.2"" From=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)""/>
        </Storyboard>";

        /// <summary>
        /// Reverses SlideUpFadeInStoryboard: the element moves down 150 and fades to 0, both in
        /// 0.25 s, ending hidden at the offset the slide-up starts from.
        /// </summary>
        internal static readonly string SlideDownFadeOutStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.25"" From=""0"" To=""150"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)""/>
            <DoubleAnimation Duration=""0:0:0.25"" From=""1"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)""/>
        </Storyboard>";

        /// <summary>
        /// With no From values, each animation starts from the current value. LayoutRoot drops 70
        /// and fades out in 0.15 s, while ContinuumElement moves 225 right and 73 down over 0.25 s,
        /// so the tapped element is still moving after the page has vanished.
        /// </summary>
        internal static readonly string ContinuumForwardOutStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.15"" To=""70"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.15"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.25"" To=""73"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""ContinuumElement""/>
            <DoubleAnimation Duration=""0:0:0.25"" To=""225"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateX)"" Storyboard.TargetName=""ContinuumElement""/>
        </Storyboard>";

        /// <summary>
        /// The arriving page rises from 150 below and fades in, while its ContinuumElement slides
        /// in from 130 to the right and 70 above (-70), all over 0.35 s.
        /// </summary>
        internal static readonly string ContinuumForwardInStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.35"" From=""150"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""-70"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""ContinuumElement""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""130"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateX)"" Storyboard.TargetName=""ContinuumElement""/>
        </Storyboard>";

        /// <summary>
        /// LayoutRoot drops to 150 and fades out, and ContinuumElement only fades, all in 0.15 s;
        /// 150 is where ContinuumForwardInStoryboard starts LayoutRoot, so going back retraces that
        /// arrival.
        /// </summary>
        internal static readonly string ContinuumBackwardOutStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.15"" To=""150"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.15"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.15"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""ContinuumElement""/>
        </Storyboard>";

        /// <summary>
        /// Starts from the end values of ContinuumForwardOutStoryboard (70, 73 and 225) and brings
        /// the page and the tapped element back into place over 0.35 s; the zero-duration animation
        /// sets ContinuumElement to full opacity at the start.
        /// </summary>
        internal static readonly string ContinuumBackwardInStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.35"" From=""70"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""73"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""ContinuumElement""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""225"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateX)"" Storyboard.TargetName=""ContinuumElement""/>
            <DoubleAnimation Duration=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""ContinuumElement""/>
        </Storyboard>";

        /// <summary>
        /// The same motion as ContinuumForwardOutStoryboard, plus HeaderTitle fading to 0 in 0.15
        /// s; HomeContinuumForwardOutAnimator loads it.
        /// </summary>
        internal static readonly string HomeContinuumForwardOutStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.15"" To=""70"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.15"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.15"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""HeaderTitle""/>
            <DoubleAnimation Duration=""0:0:0.25"" To=""73"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""ContinuumElement""/>
            <DoubleAnimation Duration=""0:0:0.25"" To=""225"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateX)"" Storyboard.TargetName=""ContinuumElement""/>
        </Storyboard>";

        /// <summary>
        /// Reverses HomeContinuumForwardOutStoryboard over 0.35 s, fading HeaderTitle back in from
        /// 0 while the element travels back from 225 across and 73 down.
        /// </summary>
        internal static readonly string HomeContinuumBackwardInStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.35"" From=""70"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""LayoutRoot""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)"" Storyboard.TargetName=""HeaderTitle""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""73"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateY)"" Storyboard.TargetName=""ContinuumElement""/>
            <DoubleAnimation Duration=""0:0:0.35"" From=""225"" To=""0"" Storyboard.TargetProperty=""(UIElement.RenderTransform).(CompositeTransform.TranslateX)"" Storyboard.TargetName=""ContinuumElement""/>
        </Storyboard>";

        /// <summary>
        /// Rotates the page from -80 degrees to flat in 0.35 s; the zero-duration animation sets
        /// opacity to 1 at once, undoing the 0 that TurnstileTransition sets on arrival.
        /// </summary>
        internal static readonly string TurnstileForwardInStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.35"" From=""-80"" To=""0"" Storyboard.TargetProperty=""(UIElement.Projection).(PlaneProjection.RotationY)""/>
            <DoubleAnimation Duration=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)""/>
        </Storyboard>";

        /// <summary>
        /// Swings the page to 50 degrees in 0.25 s, the angle TurnstileBackwardInStoryboard starts
        /// from, so a page left forward returns by reversing the swing.
        /// </summary>
        internal static readonly string TurnstileForwardOutStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.25"" From=""0"" To=""50"" Storyboard.TargetProperty=""(UIElement.Projection).(PlaneProjection.RotationY)""/>
            <DoubleAnimation Duration=""0"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)""/>
        </Storyboard>";

        /// <summary>
        /// Mirrors TurnstileForwardOutStoryboard: the page turns from 50 degrees back to flat over
        /// 0.35 s, with opacity set to 1 at once.
        /// </summary>
        internal static readonly string TurnstileBackwardInStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.35"" From=""50"" To=""0"" Storyboard.TargetProperty=""(UIElement.Projection).(PlaneProjection.RotationY)""/>
            <DoubleAnimation Duration=""0"" To=""1"" Storyboard.TargetProperty=""(UIElement.Opacity)""/>
        </Storyboard>";

        /// <summary>
        /// Swings the page to -80 degrees in 0.25 s, the angle TurnstileForwardInStoryboard starts
        /// from.
        /// </summary>
        internal static readonly string TurnstileBackwardOutStoryboard =
@"<Storyboard xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
            <DoubleAnimation Duration=""0:0:0.25"" From=""0"" To=""-80"" Storyboard.TargetProperty=""(UIElement.Projection).(PlaneProjection.RotationY)""/>
            <DoubleAnimation Duration=""0"" To=""0"" Storyboard.TargetProperty=""(UIElement.Opacity)""/>
        </Storyboard>";
    }
}
