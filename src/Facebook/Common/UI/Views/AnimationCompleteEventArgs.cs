/*
 * Carries a finished transition's type to AnimationComplete handlers.
 */
using System;

using Facebook.Common.UI.Transitions;

namespace Facebook.Common.UI.Views
{
    public class AnimationCompleteEventArgs : EventArgs
    {
        public AnimationType AnimationType { get; set; }
    }
}
