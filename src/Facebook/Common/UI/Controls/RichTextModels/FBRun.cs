/*
 * A plain text inline; ToInline wraps Text in a new Run each call.
 */
using System.Windows.Documents;

namespace Facebook.Common.UI.Controls.RichTextModels
{
    public class FBRun : IInline
    {
        public string Text { get; set; }

        public Inline ToInline()
        {
            return new Run { Text = Text };
        }
    }
}
