/*
 * Describes a span of text by its start index, length and text; Emoticon and Link build on it.
 */
namespace Facebook.Models
{
    public class DynamicTextItem
    {
        public DynamicTextItem (int startIndex, int length, string text)
        {
            Length = length;
            StartIndex = startIndex;
            Text = text;
        }

        public int Length { get; set; }

        public int StartIndex { get; set; }

        public string Text { get; set; }
    }
}
