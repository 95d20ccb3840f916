using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Facebook.Common.UI.Controls.RichTextModels
{
    /// <summary>
    /// A link over its runs. The Click handlers are attached to the Hyperlink that ToInline builds,
    /// so a handler receives that Hyperlink, with NavigateUri set to HyperlinkUri, as sender.
    /// </summary>
    public class FBHyperlink : IInline
    {
        public FBHyperlink()
        {
            Inlines = new List<IInline>();
        }

        public event RoutedEventHandler Click;

        public Uri HyperlinkUri { get; set; }

        public FontWeight FontWeight { get; set; }

        public Brush Foreground { get; set; }

        public Brush MouseOverForeground { get; set; }

        public TextDecorationCollection TextDecorations { get; set; }

        public List<IInline> Inlines { get; private set; }

        public Inline ToInline()
        {
            var hyperlink = new Hyperlink
            {
                NavigateUri = HyperlinkUri,
                FontWeight = FontWeight,
                Foreground = Foreground,
                MouseOverForeground = MouseOverForeground,
                TextDecorations = TextDecorations
            };

            if (Click != null)
            {
                hyperlink.Click += Click;
            }

            foreach (var inline in Inlines)
            {
                hyperlink.Inlines.Add(inline.ToInline());
            }

            return hyperlink;
        }
    }
}
