/*
 * Turns a RichText's text and its dynamic items (links and emoticons, each with a start index and
 * length) into a list of FBBlocks, one paragraph per block. AddItemsToMultiText walks the items in
 * order. It sends the plain text between items through CreateTextInlines, which starts a new
 * paragraph at every line break, then appends one hyperlink per word or a 16x16 image. All plain
 * text passes through DecodeHtmlText, which HTML-decodes each line and cuts it to 4000 characters.
 * Every hyperlink's click goes through InLineHyperlink_Click to the single LinkClick handler
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Facebook.Common.UI.Controls.RichTextModels;
using Facebook.Localization;
using Facebook.Models;
using Link = Facebook.Models.Link;
using IInline = Facebook.Common.UI.Controls.RichTextModels.IInline;

namespace Facebook.Common.UI.Controls
{
    public class RichTextToFBBlockConverter
    {
        public event EventHandler<LinkClickEventArgs> LinkClick;

        /// <summary>
        /// Never returned; it only holds the link font weights and brushes that CreateLink reads
        /// for every hyperlink it builds.
        /// </summary>
        private FBBlock block;

        public RichTextToFBBlockConverter(FontWeight linkFontWeight, FontWeight alternateLinkFontWeight, Brush linkForeground, Brush alternateLinkForeground, EventHandler<LinkClickEventArgs> linkHandler)
        {
            block = new FBBlock
            {
                LinkFontWeight = linkFontWeight,
                AlternateLinkFontWeight = alternateLinkFontWeight,
                LinkForeground = linkForeground,
                AlternateLinkForeground = alternateLinkForeground
            };

            // Assigning rather than adding makes the passed handler the event's only subscriber at
            // construction; a null handler leaves clicks unreported.
            LinkClick = linkHandler;
        }

        public List<FBBlock> RichTextToBlock(RichText richText) 
        {
            return AddItemsToMultiText(richText);
        }
             
        private List<FBBlock> AddItemsToMultiText(RichText richText)
        {
            var currentParagraph = new FBParagraph();
            var blocks = new List<FBBlock>();
            // Index just past the end of the last item consumed; the text from here up to the next
            // item's StartIndex is the plain gap before that item.
            var lastIndex = 0;

            if (richText.DynamicTextItems.Any())
            {
                foreach (var item in richText.DynamicTextItems)
                {
                    //For text proceeding the current dynamic text item
                    string textBeforeItem;
                    try
                    {
                        textBeforeItem = richText.Text.Substring(lastIndex, (item.StartIndex - lastIndex));
                    }
                    catch (Exception)
                    {
                        // An item whose StartIndex lies before lastIndex or past the text makes
                        // Substring throw, so the item is skipped and lastIndex stays put; the
                        // next item's gap then starts from the same place.
                        continue;
                    }
                    lastIndex = item.StartIndex + item.Length;
                    // "\r\n" is listed first so a Windows line ending splits once instead of
                    // leaving an extra empty line; empty entries are kept because each one is a
                    // blank line.
                    var lines = textBeforeItem.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                    // No line break in the gap, so the text simply continues the open paragraph.
                    if (lines.Length == 1)
                    {
                        var run = DecodeHtmlText(lines[0]);

                        currentParagraph.Inlines.Add(run);
                    }
                    else
                    {
                        CreateTextInlines(lines, ref currentParagraph, ref blocks);
                    }

                    var link = item as Link;
                    if (link != null)
                    {
                        InsertLinkInline(link, currentParagraph);
                    }

                    var emoticon = item as Emoticon;
                    if (emoticon != null)
                    {
                        InsertEmoticonInline(emoticon, currentParagraph);
                    }
                }

                //Insert the remainder of the text here
                var lastItem = richText.DynamicTextItems.Last();
                // Measured from the last item's end even if that item was skipped in the loop.
                var lastString = lastItem.StartIndex + lastItem.Length <= richText.Text.Length
                    ? richText.Text.Substring(lastItem.StartIndex + lastItem.Length)
                    : string.Empty;
                if (!string.IsNullOrEmpty(lastString))
                {
                    var lines = lastString.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    CreateTextInlines(lines, ref currentParagraph, ref blocks);

                    blocks.Add(new FBBlock { currentParagraph });
                }
                else
                {
                    blocks.Add(new FBBlock { currentParagraph });
                }

            }
            else if (!string.IsNullOrEmpty(richText.Text))
            {
                var lines = richText.Text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                CreateTextInlines(lines, ref currentParagraph, ref blocks);
                blocks.Add(new FBBlock { currentParagraph });
            }

            // Reached only when there are no items and Text is null or empty; the caller still
            // gets one block holding an empty paragraph.
            if (blocks.Count == 0 && currentParagraph != null)
            {
                var block = new FBBlock();
                block.Add(currentParagraph);
                blocks.Add(block);
            }

            return blocks;
        }

        private void InsertEmoticonInline(Emoticon emoticon, FBParagraph currentParagraph)
        {
            var inLineImage = new FBInlineUIContainer();
            var image = new System.Windows.Controls.Image
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(emoticon.ImageUri),
                Height = 16,
                Width = 16
            };

            inLineImage.Image = image;
            currentParagraph.Inlines.Add(inLineImage);
        }

        private void InsertLinkInline(Link link, FBParagraph currentParagraph)
        {
            // Each word becomes its own hyperlink so the line can wrap between words; e.g. "see
            // more photos" gives links "see ", "more " and "photos", with the space kept on every
            // word but the last.
            var linkWords = link.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < linkWords.Length; i++)
            {
                var isLastWord = i == linkWords.Length - 1;

                // For the two localized expand labels, a plain space run goes in front of the
                // first word so the label stays apart from the text before it.
                if (i == 0 && (link.Text.Equals(StringLibrary.LabelContinueReading) ||
                    link.Text.Equals(StringLibrary.LabelSeeMoreText)))
                {
                    currentParagraph.Inlines.Add(new FBRun { Text = " " });
                }

                var currentHyperLink = CreateLink(link, linkWords, i, isLastWord);
                currentParagraph.Inlines.Add(currentHyperLink);
            }
        }

        private FBHyperlink CreateLink(Link link, string[] linkWords, int i, bool isLastWord)
        {
            var retVal = new FBHyperlink();
            retVal.HyperlinkUri = link.NavigateUri;
            // Absolute URIs get the primary link weight and brush, and relative ones get the
            // alternate pair; e.g. a relative page path renders in AlternateLinkForeground.
            retVal.FontWeight = link.NavigateUri.IsAbsoluteUri ? block.LinkFontWeight : block.AlternateLinkFontWeight;
            retVal.Foreground = link.NavigateUri.IsAbsoluteUri ? block.LinkForeground : block.AlternateLinkForeground;
            retVal.MouseOverForeground = link.NavigateUri.IsAbsoluteUri
                ? block.LinkForeground
                : block.AlternateLinkForeground;
            retVal.Click += InLineHyperlink_Click;
            // Clears any underline so links stand out only by weight and colour.
            retVal.TextDecorations = null;

            // Each word is HTML-decoded but, unlike plain text, is not held to the 4000-character
            // limit.
            retVal.Inlines.Add(new FBRun
            {
                Text =
                    HttpUtility.HtmlDecode(linkWords[i] + (!isLastWord
                        ? " "
                        : string.Empty))
            });

            return retVal;
        }

        /// <summary>
        /// Forwards only clicks whose sender is a Hyperlink with a NavigateUri; any other click is
        /// dropped without notice.
        /// </summary>
        private void InLineHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var target = sender as Hyperlink;
            if(target == null)
            {
                return;
            }

            Uri navigateUri = target.NavigateUri;
            if (navigateUri != null)
            {
                var linkEventArgs = new LinkClickEventArgs { NavigateUri = navigateUri };

                if (LinkClick != null)
                    LinkClick(this, linkEventArgs);
            }
        }

        /// <summary>
        /// Adds each line to the open paragraph. After every line but the last, it closes that
        /// paragraph into a new block and opens a fresh one, updating the caller's variables
        /// through ref. E.g. lines "a", "b", "" give blocks [a] and [b], and an empty paragraph is
        /// left open for the caller to continue or close.
        /// </summary>
        private void CreateTextInlines(string[] lines, ref FBParagraph currentParagraph, ref List<FBBlock> blocks)
        {
            var tempParagraph = currentParagraph;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] != null)
                {
                    var run = DecodeHtmlText(lines[i]);
                    currentParagraph.Inlines.Add(run);
                }

                tempParagraph = currentParagraph;
                if (i != lines.Length - 1)
                {
                    var block = new FBBlock { currentParagraph };
                    blocks.Add(block);
                    currentParagraph = new FBParagraph();
                }
            }
            currentParagraph = tempParagraph;
        }

        /// <summary>
        /// Ensure that no text is longer than 4000 characters to prevent texblock from crashing.
        /// </summary>
        private static FBRun DecodeHtmlText(string lineText)
        {
            string decodedHtml = EnsureSingleLinesAreWithinReasonableSize(HttpUtility.HtmlDecode(lineText));

            var run = new FBRun { Text = decodedHtml };
            return run;
        }

        private static string EnsureSingleLinesAreWithinReasonableSize(string decodedHtml)
        {
            // The limit counts decoded characters; e.g. a 4010-character decoded line keeps its
            // first 4000 and the rest is dropped.
            if (decodedHtml.Length > 4000)
            {
                decodedHtml = decodedHtml.Substring(0, 4000);
            }
            return decodedHtml;
        }
    }
}
