/*
 * A rich-text model paragraph; ToParagraph turns each of its inlines into one Documents inline, in
 * list order.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace Facebook.Common.UI.Controls.RichTextModels
{
    public class FBParagraph
    {
        public FBParagraph()
        {
            Inlines = new List<IInline>();
        }

        public List<IInline> Inlines { get; private set; }

        public Paragraph ToParagraph()
        {
            var paragraph = new Paragraph();
            // An empty Inlines list gives an empty Paragraph, not null.
            foreach (var inline in Inlines)
            {
                paragraph.Inlines.Add(inline.ToInline());
            }

            return paragraph;
        }
    }
}
