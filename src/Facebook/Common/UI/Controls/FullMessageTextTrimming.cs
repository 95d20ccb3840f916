/*
 * Names two trimming modes; WordEllipsis, value zero, is the enum default.
 */
namespace Facebook.Common.UI.Controls
{
    public enum FullMessageTextTrimming
    {
        WordEllipsis,
        ContinueReadingHyperlink
    }
}
