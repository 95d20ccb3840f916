/*
 * Names eight transition kinds plus None, which is zero, so unset fields hold None.
 */
namespace Facebook.Common.UI.Controls
{
    public enum NavigationTransitions
    {
        None,
        TurnstileTo,
        TurnstileFrom,
        PushFromRight,
        PushFromLeft,
        SlideOverFromRight,
        SlideAwayToRight,
        SlideOverFromBottom,
        SlideAwayToBottom
    }
}
