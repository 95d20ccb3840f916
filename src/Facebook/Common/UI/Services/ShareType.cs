/*
 * Five share kinds; None is zero, the value unset fields hold.
 */
namespace Facebook.Common.UI.Services
{
    public enum ShareType
    {
        None,
        Pictures,
        Video,
        Mixed,
        Text
    }
}
