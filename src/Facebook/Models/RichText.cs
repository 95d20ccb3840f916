using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Models
{
    /// <summary>
    /// A text with the links (HTML anchors and bare web addresses) and, when asked, the emoticons
    /// found in it, each item giving its place in Text. A text longer than the character limit is
    /// cut there, never inside an item, and ends with the see-more text as a link. A limit of zero
    /// or less keeps the whole text.
    /// </summary>
    public class RichText
    {
        private static readonly Uri SeeMoreUri = new Uri("SeeMore", UriKind.Relative);

        public RichText(string text, string seeMoreText, bool showEmoticonsAsImages, int maxCharacters)
        {
            Text = text;
            DynamicTextItems = new List<DynamicTextItem>();

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Anchors come first, so an address inside an anchor is not found twice, and an
            // emoticon-like run inside a link is left as text.
            var items = new List<DynamicTextItem>();
            AddItems(items, TextPatternMatcher.GetHrefMatches(text) ?? new List<Link>());
            AddItems(items, TextPatternMatcher.GetUriMatches(text));
            if (showEmoticonsAsImages)
            {
                AddItems(items, TextPatternMatcher.FindEmoticons(text));
            }

            items = items.OrderBy(i => i.StartIndex).ToList();

            if (maxCharacters > 0 && text.Length > maxCharacters)
            {
                int cutIndex = maxCharacters;
                foreach (var item in items)
                {
                    if (item.StartIndex < cutIndex && item.StartIndex + item.Length > cutIndex)
                    {
                        cutIndex = item.StartIndex;
                    }
                }

                items.RemoveAll(i => i.StartIndex >= cutIndex);
                Text = text.Substring(0, cutIndex).TrimEnd();
                items.Add(new Link(Text.Length, seeMoreText.Length, seeMoreText, SeeMoreUri));
                Text += seeMoreText;
            }

            DynamicTextItems = items;
        }

        public string Text { get; private set; }

        /// <summary>
        /// Links and emoticons in the order they stand in Text; none overlaps another.
        /// </summary>
        public List<DynamicTextItem> DynamicTextItems { get; private set; }

        private static void AddItems(List<DynamicTextItem> items, IEnumerable<DynamicTextItem> found)
        {
            foreach (var item in found)
            {
                if (!items.Any(i => item.StartIndex < i.StartIndex + i.Length && i.StartIndex < item.StartIndex + item.Length))
                {
                    items.Add(item);
                }
            }
        }
    }
}
