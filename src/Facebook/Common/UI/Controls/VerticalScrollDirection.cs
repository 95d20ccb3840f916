/*
 * Two directions, with Up as zero and the default; Down is one.
 */
namespace Facebook.Common.UI.Controls
{
    public enum VerticalScrollDirection
    {
        Up,
        Down
    }
}
