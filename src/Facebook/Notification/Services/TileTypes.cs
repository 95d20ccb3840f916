/*
 * Enumerates tile kinds: primary, album, event, group, message and an Unknown member.
 */
namespace Facebook.Notification.Services
{
    public enum TileTypes
    {
        Primary,
        Album,
        Event,
        Group,
        Message,
        Unknown
    }
}
