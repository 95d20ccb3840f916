/*
 * Reasons a place can be flagged; None is the zero default.
 */
namespace Facebook.ViewModels
{
    public enum PlaceFlag
    {
        None,
        InfoIncorrect,
        Closed,
        Duplicate,
        Offensive,
    }
}
