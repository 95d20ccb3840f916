/*
 * Slide animator whose storyboard is parsed from Storyboards.SlideDownFadeOutStoryboard once per
 * instance, at construction.
 */
using System.Windows.Markup;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class SlideDownAnimator : SlideAnimator
    {
        #region Constructors

        public SlideDownAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.SlideDownFadeOutStoryboard) as System.Windows.Media.Animation.Storyboard;
        }
        #endregion
    }
}
