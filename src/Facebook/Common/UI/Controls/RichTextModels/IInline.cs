using System.Windows.Documents;

namespace Facebook.Common.UI.Controls.RichTextModels
{
    /// <summary>
    /// One inline of a rich-text model paragraph; ToInline builds the Documents element shown in a
    /// RichTextBox.
    /// </summary>
    public interface IInline
    {
        Inline ToInline();
    }
}
