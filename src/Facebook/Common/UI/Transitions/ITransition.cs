/*
 * Contract for a transition: two page callbacks, one per navigation direction, and four animator
 * helpers, one per direction-and-phase pair.
 */
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Transitions
{
    public interface ITransition
    {
        void OnForwardNavigatedTo(PhoneApplicationPage page);

        void OnBackwardNavigatedTo(PhoneApplicationPage page);

        AnimatorHelperBase ForwardInStoryboard { get; }

        AnimatorHelperBase ForwardOutStoryboard { get; }

        AnimatorHelperBase BackwardInStoryboard { get; }

        AnimatorHelperBase BackwardOutStoryboard { get; }
    }
}
