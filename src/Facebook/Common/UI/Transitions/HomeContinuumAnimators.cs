using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Facebook.Common.UI.Transitions
{
    /// <summary>
    /// Leaves the home page: HomeContinuumAnimator moves a snapshot of the tapped name and plays the
    /// header storyboard beside this one.
    /// </summary>
    public class HomeContinuumForwardOutAnimator : HomeContinuumAnimator
    {
        public HomeContinuumForwardOutAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.HomeContinuumForwardOutStoryboard) as Storyboard;
        }
    }

    /// <summary>
    /// Returns to the home page, bringing the tapped name back into place.
    /// </summary>
    public class HomeContinuumBackwardInAnimator : HomeContinuumAnimator
    {
        public HomeContinuumBackwardInAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.HomeContinuumBackwardInStoryboard) as Storyboard;
        }
    }
}
