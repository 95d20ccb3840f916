using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Facebook.Common.UI.Controls.RichTextModels
{
    /// <summary>
    /// The paragraphs of one block of rich text, plus the link weights and brushes the converter
    /// reads when it builds hyperlinks.
    /// </summary>
    public class FBBlock : List<FBParagraph>
    {
        public FontWeight LinkFontWeight { get; set; }

        public FontWeight AlternateLinkFontWeight { get; set; }

        public Brush LinkForeground { get; set; }

        public Brush AlternateLinkForeground { get; set; }

        /// <summary>
        /// Builds one Documents paragraph per model paragraph; a null block gives none.
        /// </summary>
        public static List<Block> BlockAdapter(FBBlock block)
        {
            if (block == null)
            {
                return new List<Block>();
            }

            return block.Select(paragraph => (Block)paragraph.ToParagraph()).ToList();
        }
    }
}
