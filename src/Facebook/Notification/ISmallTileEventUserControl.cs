/*
 * Declares a control that exposes a settable day-of-week string for a small tile.
 */
namespace Facebook.Notification
{
    public interface ISmallTileEventUserControl
    {
        string DayOfWeek { get; set; }
    }
}
