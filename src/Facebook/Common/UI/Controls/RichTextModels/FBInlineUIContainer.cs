/*
 * A rich-text inline that wraps an Image in an InlineUIContainer, so a picture sits among text
 * runs.
 */
using System.Windows.Controls;
using System.Windows.Documents;

namespace Facebook.Common.UI.Controls.RichTextModels
{
    public class FBInlineUIContainer : IInline
    {
        public Image Image { get; set; }

        public Inline ToInline()
        {
            return new InlineUIContainer { Child = Image };
        }
    }
}
