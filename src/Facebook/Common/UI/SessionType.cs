/*
 * Three session kinds; None, value zero, is what unset fields hold.
 */
namespace Facebook.Common.UI
{
    public enum SessionType
    {
        None,
        Home,
        DeepLink
    }
}
