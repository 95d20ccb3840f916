// Stand-in for the phone's System.Windows.Documents types the app uses: the text elements of a RichTextBox
// (paragraphs, runs, hyperlinks, line breaks, inline elements). Nothing is laid out, so text positions have no extent.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public enum LogicalDirection
    {
        Backward,
        Forward
    }

    public abstract class TextElement : DependencyObject
    {
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public Brush Foreground { get; set; }
    }

    public abstract class Inline : TextElement
    {
        public TextDecorationCollection TextDecorations { get; set; }
    }

    public abstract class Block : TextElement
    {
    }

    public sealed class InlineCollection : Collection<Inline>
    {
    }

    public sealed class BlockCollection : Collection<Block>
    {
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }

    public sealed class LineBreak : Inline
    {
    }

    [ContentProperty("Inlines")]
    public class Span : Inline
    {
        public Span()
        {
            Inlines = new InlineCollection();
        }

        public InlineCollection Inlines { get; private set; }
    }

    public sealed class Hyperlink : Span
    {
        public Uri NavigateUri { get; set; }
        public Brush MouseOverForeground { get; set; }

        public event RoutedEventHandler Click;
    }

    [ContentProperty("Child")]
    public sealed class InlineUIContainer : Inline
    {
        public UIElement Child { get; set; }
    }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new InlineCollection();
        }

        public InlineCollection Inlines { get; private set; }
    }

    /// <summary>A position in a RichTextBox's content; with nothing laid out, every character rectangle is empty.</summary>
    public sealed class TextPointer
    {
        private readonly int offset;

        internal TextPointer(int offset)
        {
            this.offset = offset;
        }

        /// <summary>
        /// In this stub this is always true, whatever the position.
        /// </summary>
        public bool IsAtInsertionPosition
        {
            get { return true; }
        }

        public Rect GetCharacterRect(LogicalDirection direction)
        {
            return new Rect();
        }

        /// <summary>
        /// In this stub this never gives null, unlike the phone's TextPointer, which gives null
        /// when the offset runs past the content.
        /// </summary>
        public TextPointer GetPositionAtOffset(int offset, LogicalDirection direction)
        {
            return new TextPointer(this.offset + offset);
        }
    }
}
