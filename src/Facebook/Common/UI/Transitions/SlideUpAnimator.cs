/*
 * Slide animator whose storyboard is parsed from Storyboards.SlideUpFadeInStoryboard each time an
 * instance is constructed.
 */
using System.Windows.Markup;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public class SlideUpAnimator : SlideAnimator
    {
        #region Constructors

        public SlideUpAnimator()
        {
            Storyboard = XamlReader.Load(Storyboards.SlideUpFadeInStoryboard) as System.Windows.Media.Animation.Storyboard;
        }
        #endregion
    }
}
