/*
 * Drives the home feed, the comments page and the composer and share pages through the test phone,
 * then checks what their view models show. Meanwhile, other accounts act on the same test server
 * through direct HTTP calls. Each test resumes the phone and signs in. Token logs another account
 * in through the REST login endpoint, and Graph posts as that account. Data made mid-test
 * therefore appears only after a Feed.Load. Posted texts carry a Guid so that Single finds exactly
 * one match even when the server already holds earlier runs' posts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Facebook.Localization;
using Facebook.Models;
using Facebook.ViewModels;
using Facebook.Views;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xunit;

namespace Facebook.Tests
{
    /// <summary>The news feed, a post's comments and likes, and the composer and share pages, on the seeded stand-in.</summary>
    public class FeedTests
    {
        /// <summary>
        /// One static client is shared by Token and Graph across all tests, rather than one per
        /// call.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public void HomeFeedShowsFriendsPostsNewestFirstRefreshesPagesAndDeletesOwnPost()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            var feed = ((HomePageVm)phone.ViewModel).Feed;
            // Other accounts act with their own tokens, so their posts, likes and comments arrive
            // as friends' activity, not the signed-in user's.
            var blair = Token(phone, "blair.chen@example.com", "bookshelf7");
            var alex = Token(phone, "alex.morgan@example.com", "trailmix42");
            var blairPost = Graph(phone, blair, "me/feed", "Blair's new shelf, day " + Guid.NewGuid());
            Graph(phone, blair, blairPost + "/likes", null);
            Graph(phone, alex, blairPost + "/comments", "Nice!");
            var ownPost = Graph(phone, alex, "me/feed", "Alex's post to delete " + Guid.NewGuid());

            // With "true" the loaded posts go straight into Feed. The queuing test below shows
            // that "false" holds newer posts back in NewStories instead.
            phone.Call("Feed.Load", "true");

            var posts = feed.Feed.ToList();
            Assert.Equal(25, posts.Count);
            // Compares the feed with its own copy sorted newest first by OrderByDateTime; any post
            // out of order makes the two id sequences differ.
            Assert.Equal(posts.OrderByDescending(p => p.OrderByDateTime).Select(p => p.PostId), posts.Select(p => p.PostId));
            var shown = posts.Single(p => p.PostId == blairPost);
            Assert.Equal("Blair Chen", shown.FromName);
            // One like from one account and one comment from another were posted just before the
            // load, so both counts must be 1.
            Assert.Equal((1, 1), (shown.LikeCount, shown.CommentCount));

            phone.Call("Feed.NextPage");
            // NextPage appends to Feed: every post after the first 25 must be no newer than the
            // last post of the first page.
            Assert.True(feed.Feed.Count > 25);
            Assert.All(feed.Feed.Skip(25), p => Assert.True(p.OrderByDateTime <= posts.Last().OrderByDateTime));
            var checkIn = feed.Feed.Single(p => p.PostId == "100003_300004");
            // The seeded check-in 100003_300004 has its author line built from the localized "at"
            // verb followed by the page link HTML for page 200001; Contains allows the author's
            // name before it.
            Assert.Contains(StringLibrary.LabelPostAuthorAtLocationVerb + " " + PostHelper.GetPageHtml("200001", "Harbor Coffee"), checkIn.AuthorName);

            // The post must leave Feed at once, and stay gone after a full reload, which shows the
            // server deleted it too.
            phone.Call("Feed.DeletePost", ownPost);
            Assert.DoesNotContain(feed.Feed, p => p.PostId == ownPost);
            phone.Call("Feed.Load", "true");
            Assert.DoesNotContain(feed.Feed, p => p.PostId == ownPost);
        }

        [Fact]
        public void CommentsPageLikesCommentsEditsDeletesAndTheFeedCountsFollow()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            var blair = Token(phone, "blair.chen@example.com", "bookshelf7");
            var postId = Graph(phone, blair, "me/feed", "Which trail this weekend? " + Guid.NewGuid());
            // The comment is posted before the load, so the page opens with exactly one comment,
            // matching CommentCount=1 in the query.
            var blairComment = Graph(phone, blair, postId + "/comments", "Lake 22 maybe");
            phone.Call("Feed.Load", "true");

            phone.Open("/Views/PostComments.xaml?PostId=" + postId + "&FeedType=HomeNews&FeedUserId=100001&CommentCount=1&LikeCount=0&Mode=comments");
            var vm = (CommentPageVm)phone.ViewModel;
            Assert.Equal("Lake 22 maybe", vm.Comments.Single().Message);

            // ChangeLike likes the post as the signed-in user, which is why UserLikes turns true
            // and LikesCount becomes 1.
            phone.Call("ChangeLike");
            phone.Call("PublishComment", "Count me in");
            var mine = vm.Comments.Single(c => c.Message == "Count me in").Id;
            // EditComment takes the new text first and the comment id second; the edit must reach
            // both vm.Post.Comments.Data and vm.Comments.
            phone.Call("EditComment", "Count me in, I'll drive", mine);
            phone.Call("LikeComment", blairComment);
            Assert.True(vm.UserLikes);
            Assert.Equal(1, vm.LikesCount);
            Assert.Equal(new[] { "Lake 22 maybe", "Count me in, I'll drive" }, vm.Post.Comments.Data.Select(c => c.Message));
            // The other account's comment sits at index 0 because it was written first, so its
            // single like shows there.
            Assert.Equal(1, vm.Comments[0].LikeCount);
            Assert.Equal("Count me in, I'll drive", vm.Comments[1].Message);

            // Deleting the user's own comment and calling ChangeLike again undoes both earlier
            // changes.
            phone.Call("DeleteComment", mine);
            phone.Call("ChangeLike");
            Assert.Single(vm.Comments);
            Assert.False(vm.UserLikes);

            // Liking the post again before going Back lets the home feed's entry show the same
            // totals: 1 like and 1 comment, since the deleted comment no longer counts.
            phone.Call("LikeComment", blairComment);
            phone.Call("ChangeLike");
            phone.Back();
            var post = ((HomePageVm)phone.ViewModel).Feed.Feed.Single(p => p.PostId == postId);
            Assert.Equal((1, 1), (post.LikeCount, post.CommentCount));
        }

        [Fact]
        public void NewPostWithPrivacyTagAndPlacePhotoAndVideoPostsAndAShareReachTheFeed()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            var text = "Off to the lake " + Guid.NewGuid();
            phone.Open("/Views/NewPost.xaml?FeedType=HomeNews&FeedUserId=100001");
            phone.Call("TagFriend", "100002");
            phone.Call("SetPlace", "200001");
            phone.Call("ChoosePrivacy", "EVERYONE");
            phone.Call("Send", text);
            // After a successful send the composer returns to the Home page.
            Assert.IsType<Home>(phone.Page);

            var photo = Path.GetTempFileName();
            // Writes a few bytes to a temp file; AddPhoto then takes the path set in
            // PhotoChooserTask.NextPhoto.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            phone.Open("/Views/NewPost.xaml?FeedType=HomeNews&FeedUserId=100001");
            PhotoChooserTask.NextPhoto = photo;
            phone.Call("AddPhoto");
            phone.Call("Send", "Lake photo " + text);
            phone.Open("/Views/NewPost.xaml?FeedType=HomeNews&FeedUserId=100001");
            // The same file is passed straight to AddVideo as a path; after the reload it must
            // arrive as a video attachment.
            phone.Call("AddVideo", photo);
            phone.Call("Send", "Lake video " + text);
            Assert.IsType<Home>(phone.Page);

            // Shares the seeded post 100004_300005; the share appears among that post's
            // RelatedPosts, not as a post matched by its text.
            phone.Open("/Views/SharePost.xaml?id=100004_300005&FeedType=HomeNews&FeedUserId=100001");
            phone.Call("Send", "Worth a read " + text);
            Assert.IsType<Home>(phone.Page);

            phone.Call("Feed.Load", "true");
            var feed = ((HomePageVm)phone.ViewModel).Feed.Feed.ToList();
            var post = feed.Single(p => p.Message == text);
            // The privacy value, the single tagged id and the place id set in the composer are
            // read back from the reloaded feed.
            Assert.Equal(("EVERYONE", "100002", "200001"), (post.Privacy.Value, post.TaggedIds.Single(), post.PlaceId));
            Assert.Equal("photo", feed.Single(p => p.Message == "Lake photo " + text).Attachment.Media.Single().Type);
            Assert.Equal("video", feed.Single(p => p.Message == "Lake video " + text).Attachment.Media.Single().Type);
            Assert.Contains(feed.Single(p => p.PostId == "100004_300005").RelatedPosts, p => p.Message == "Worth a read " + text);
        }

        [Fact]
        public void NewerPostsAreQueuedOnceAsNewStoriesThenSwitchedInOrMergedAtOnce()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            var feed = ((HomePageVm)phone.ViewModel).Feed;
            var blair = Token(phone, "blair.chen@example.com", "bookshelf7");
            phone.Call("Feed.Load", "true");
            var first = Graph(phone, blair, "me/feed", "First news " + Guid.NewGuid());

            // Two background loads fetch the new post, yet it must be queued only once and kept
            // out of Feed.
            phone.Call("Feed.Load", "false");
            phone.Call("Feed.Load", "false");
            Assert.DoesNotContain(feed.Feed, p => p.PostId == first);
            Assert.Equal(new[] { first }, feed.NewStories.Select(p => p.PostId));
            Assert.Equal(1, feed.NewStoriesCount);

            // ResetNewStories switches the queued post in at the top, leaves 25 posts and clears
            // the count.
            phone.Call("Feed.ResetNewStories", "true");
            Assert.Equal(first, feed.Feed[0].PostId);
            Assert.Equal(25, feed.Feed.Count);
            Assert.Equal(0, feed.NewStoriesCount);

            var second = Graph(phone, blair, "me/feed", "Second news " + Guid.NewGuid());
            // This merge runs before any load has seen the second post. The merge after the
            // following load puts it on top while keeping 25 posts and emptying NewStories.
            phone.Call("Feed.MergeNewStories", "true");
            phone.Call("Feed.Load", "false");
            phone.Call("Feed.MergeNewStories", "false");
            Assert.Equal(new[] { second, first }, feed.Feed.Take(2).Select(p => p.PostId));
            Assert.Equal(25, feed.Feed.Count);
            Assert.Empty(feed.NewStories);
        }

        [Fact]
        public void FailedLoadsAndRefusedPostsReportFailure()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);

            // A lone quote as UserId makes the load fail, as the asserts below require.
            var broken = new FeedVm { FeedType = FeedType.HomeNews, UserId = "'" };
            // Calls made on a view model directly, not through phone.Call, run through
            // Handset.Dispatcher, and Settle lets the async work finish before the asserts.
            Handset.Dispatcher.Invoke(() => broken.Load(true));
            phone.Settle();
            Assert.True(broken.DataLoadFailed);
            Assert.Empty(broken.Feed);
            Handset.Dispatcher.Invoke(() => broken.NextPage());
            phone.Settle();
            // Paging after a failed load must not leave IsPaginating set, and it must show the
            // load-failed footer.
            Assert.False(broken.IsPaginating);
            Assert.Equal(StringLibrary.MessageLoadFailed, broken.StatusFooter);

            // An unknown post id makes the comments page report failure. With another FeedUserId
            // the page is opened twice, and the second open must still report it.
            phone.Open("/Views/PostComments.xaml?PostId=100001_999999&FeedType=HomeNews&FeedUserId=100001");
            Assert.True(((CommentPageVm)phone.ViewModel).DataLoadFailed);
            phone.Open("/Views/PostComments.xaml?PostId=100001_999999&FeedType=HomeNews&FeedUserId=100077");
            phone.Open("/Views/PostComments.xaml?PostId=100001_999999&FeedType=HomeNews&FeedUserId=100077");
            Assert.True(((CommentPageVm)phone.ViewModel).DataLoadFailed);

            phone.Open("/Views/NewPost.xaml?FeedType=HomeNews&FeedUserId=100001");
            bool? posted = null;
            // Posting only a space, with no tags and no place, must call back with ok set to
            // false; the callback's second argument is ignored.
            Handset.Dispatcher.Invoke(() => ((NewPostVm)phone.ViewModel).Post(" ", new List<User>(), null, (ok, handled) => posted = ok));
            phone.Settle();
            Assert.False(posted);

            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            PhotoChooserTask.NextPhoto = photo;
            phone.Call("AddPhoto");
            // With a photo attached and empty text, Send must leave the composer open.
            phone.Call("Send", "");
            Assert.IsType<NewPost>(phone.Page);
        }

        private static string Token(Handset phone, string email, string password)
        {
            // Logs in through the REST auth.login method with the email escaped into the query and
            // the password appended as given; the reply's access_token is returned.
            var reply = Http.GetStringAsync(phone.Server.BaseUrl + "/api.facebook.com/restserver.php?method=auth.login&format=json&email=" + Uri.EscapeDataString(email) + "&password=" + password).Result;
            return (string)JObject.Parse(reply)["access_token"];
        }

        /// <summary>Another phone's Graph POST: a post, comment or like made meanwhile; gives the new id.</summary>
        private static string Graph(Handset phone, string token, string path, string message)
        {
            var form = new Dictionary<string, string> { { "access_token", token } };
            // A null message sends only the token, which is how the like on a post is made.
            if (message != null)
            {
                form["message"] = message;
            }

            // The reply is parsed as a JToken because it may not be a JSON object; in that case
            // null is returned, and the like call ignores the result.
            var reply = JToken.Parse(Http.PostAsync(phone.Server.BaseUrl + "/graph.facebook.com/" + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
            return reply is JObject ? (string)reply["id"] : null;
        }
    }
}
