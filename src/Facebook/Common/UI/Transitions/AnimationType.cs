/*
 * Four animation kinds, each pairing forward or backward with in or out.
 */
namespace Facebook.Common.UI.Transitions
{
    public enum AnimationType
    {
        NavigateBackwardIn,
        NavigateBackwardOut,
        NavigateForwardIn,
        NavigateForwardOut
    }
}
