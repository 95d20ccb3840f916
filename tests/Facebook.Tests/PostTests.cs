/*
 * Checks that a post built from a stream row by FeedRows.FilledPost carries its author, tagged
 * user, place, attachment and photos, and that its plain and HTML display text join the message,
 * the tagged name and the place. The second test checks that the post's rich text marks links and
 * emoticons, and that a long message is shortened to end in a see-more label.
 */
using System.Linq;
using Facebook.Localization;
using Facebook.Models;
using Xunit;

namespace Facebook.Tests
{
    public class PostTests
    {
        [Fact]
        public void StreamRowWithItsUsersPlaceAndPhotosBecomesTheFeedText()
        {
            Post post = FeedRows.FilledPost();

            Assert.Equal("Ann Lee", post.Author.Name);
            Assert.Equal("Bob Ray", Assert.Single(post.TaggedUsers).Name);
            Assert.Equal("Cafe Blue", post.Place.Name);
            Assert.Equal("Mobile Uploads", post.Attachment.Name);
            // Assert.Equal on two sequences compares them item by item, so the photo sources must
            // also come back in this order.
            Assert.Equal(new[] { "http://img/7_n.jpg", "http://img/7_s.jpg" }, post.PhotoImages.Select(p => p.Source));

            Assert.StartsWith("Lunch with Bob http://example.com/menu :)", post.DisplayMessage);
            Assert.Contains("Bob Ray", post.DisplayMessage);
            // The display message ends with the at-place separator, one space and the place name.
            Assert.EndsWith(StringLibrary.AtPlaceSeparator + " Cafe Blue", post.DisplayMessage);
            // The HTML is passed as the failure message so a mismatch prints the whole markup.
            Assert.True(post.DisplayMessageHtml.Contains("<a href=\"/profile.php?id=200\">Bob Ray</a>"), post.DisplayMessageHtml);
            Assert.Contains("<a href=\"/places/300/300?placeId=300\">Cafe Blue</a>", post.DisplayMessageHtml);
            Assert.Contains("/profile.php?id=100", post.AuthorRichText.Text);
            Assert.True(post.IsValid);
        }

        [Fact]
        public void RichTextFindsLinksAndEmoticonsAndCutsLongTextWithSeeMore()
        {
            Post post = FeedRows.FilledPost();
            var items = post.PostRichText.DynamicTextItems;
            // StartIndex and Length index into PostRichText.Text, so this substring is exactly the
            // text the Link item covers.
            Assert.Contains(items, i => i is Link && post.PostRichText.Text.Substring(i.StartIndex, i.Length) == "http://example.com/menu");
            Assert.Contains(items, i => i is Emoticon);

            // 150 copies of "word" joined by single spaces give 150 × 4 + 149 = 749 characters.
            string longMessage = string.Join(" ", Enumerable.Repeat("word", 150));
            // Only the message inside the stream row is swapped, so everything else about the post
            // stays the same as in the first test.
            Post longPost = FeedRows.FilledPost(FeedRows.StreamRow.Replace("Lunch with Bob http://example.com/menu :)", longMessage));
            string text = longPost.PostRichText.Text;
            Assert.True(text.Length < longMessage.Length);
            Assert.EndsWith(StringLibrary.LabelSeeMoreText, text);
            // The see-more label appended at the end is itself the last dynamic item, a Link.
            Assert.IsType<Link>(longPost.PostRichText.DynamicTextItems.Last());
        }
    }
}
