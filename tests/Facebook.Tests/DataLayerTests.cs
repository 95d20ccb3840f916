/*
 * Tests the data layer directly against the API server started in-process, without any page or
 * view model. ApiServerFixture starts the server once for the class and points the phone's network
 * setting at it, clearing that setting again on disposal. Each test first runs the private SignIn
 * helper, which restarts the shared FacebookData with fresh settings, fetches a machine id,
 * restarts with that id and then logs in. As a result, no test depends on session state left by
 * another. Callback-style calls are bridged into TaskCompletionSource tasks so the tests can await
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiStandIn;
using Facebook.Api;
using Facebook.Data;
using Facebook.Data.Helpers;
using Facebook.Helpers;
using Facebook.Models;
using Facebook.Services;
using Phone.Stubs;
using Xunit;

namespace Facebook.Tests
{
    /// <summary>The API stand-in, started in-process, with the phone's outside addresses pointed at it.</summary>
    public sealed class ApiServerFixture : IDisposable
    {
        public ApiServerFixture()
        {
            Server = ApiServer.Start();
            Network.Server = Server.BaseUrl;
        }

        public ApiServer Server { get; private set; }

        public void Dispose()
        {
            // Clearing Network.Server leaves the setting unset until TestPhone.Resume points it at
            // a server again.
            Network.Server = null;
            Server.Dispose();
        }
    }

    /// <summary>FacebookData as the app uses it, against the seeded stand-in (user 100001 and friends).</summary>
    public class DataLayerTests : IClassFixture<ApiServerFixture>
    {
        private const string Me = "100001";

        /// <summary>
        /// The process-wide instance is shared with the app tests; SignIn re-establishes the
        /// session each test needs.
        /// </summary>
        private static readonly FacebookData Data = FacebookData.Current;

        /// <summary>
        /// The parameter is not used in the body; asking for it makes xUnit create the fixture,
        /// which starts the server before this class's tests run.
        /// </summary>
        public DataLayerTests(ApiServerFixture server)
        {
        }

        [Fact]
        public async Task SignInWithTheRightPasswordStartsASignedSession()
        {
            LoginEventArgs loggedIn = null;
            EventHandler<LoginEventArgs> onLogin = (sender, e) => loggedIn = e;
            // The handler is attached only around sign-in and removed right after, because the
            // shared instance outlives this test.
            Data.LoggedIn += onLogin;
            var error = await SignIn("alex.morgan@example.com", "trailmix42");
            Data.LoggedIn -= onLogin;

            Assert.Null(error);
            Assert.Equal(Me, Data.AppSettings.CurrentUserId);
            Assert.Equal(Me, loggedIn.UserId);
            Assert.False(string.IsNullOrEmpty(loggedIn.UserSettings.DecryptedAccessToken));
            // me() must resolve to the user whose session SignIn just started.
            var me = await Data.Query<List<User>>("SELECT uid, name FROM user WHERE uid = me()");
            Assert.Equal("Alex Morgan", Assert.Single(me).Name);
        }

        [Fact]
        public async Task SignInWithAWrongPasswordIsRefusedWithTheRestError()
        {
            var error = await SignIn("alex.morgan@example.com", "wrong");

            var restError = Assert.IsType<FacebookRestException>(error);
            Assert.Equal("401", restError.ErrorCode);
            // A refused login leaves CurrentUserId empty on the fresh settings SignIn created.
            Assert.True(string.IsNullOrEmpty(Data.AppSettings.CurrentUserId));
        }

        [Fact]
        public async Task HomeFeedMultiqueryGivesTheFriendsPostsNewestFirstWithTheirAuthors()
        {
            await SignIn("alex.morgan@example.com", "trailmix42");

            var results = await Data.Multiquery(FqlQueries.GetFeed(FeedType.HomeNews, Me, 10));
            // The multiquery returns separate result sets; JoinQueryResults combines them into
            // posts that carry their authors' names.
            var posts = results.JoinQueryResults(FeedType.HomeNews, Me, true, false);

            Assert.True(posts.Count >= 3, "seeded posts: " + posts.Count);
            Assert.Equal(posts.OrderByDescending(p => p.CreatedTime).Select(p => p.PostId), posts.Select(p => p.PostId));
            Assert.Contains(posts, p => p.FromId != Me);
            Assert.All(posts, p => Assert.False(string.IsNullOrEmpty(p.FromName)));
        }

        [Fact]
        public async Task CommentPostedIsReadBackByTheCommentsMultiquery()
        {
            await SignIn("alex.morgan@example.com", "trailmix42");
            var feed = await Data.Multiquery(FqlQueries.GetFeed(FeedType.HomeNews, Me, 1));
            // The first result set of the feed multiquery holds the posts; with a limit of 1, the
            // post used is the first one returned.
            var postId = ((List<Post>)feed[0])[0].PostId;
            // A Guid makes the text unique, so the read-back can only match the comment this run
            // posted.
            var text = "Test comment " + Guid.NewGuid().ToString("N");

            var posted = new TaskCompletionSource<Comment>();
            // The callback completes the task source with the comment, or faults it with the error
            // so the await below throws.
            Data.Post<Comment>(postId + "/comments", new Dictionary<string, string> { { "message", text } }, (comment, error, handled) =>
            {
                if (error != null) posted.SetException(error); else posted.SetResult(comment);
            });
            var id = (await posted.Task).Id;

            // In the comments multiquery, result set 0 holds the comments and result set 2 holds
            // the users who wrote them.
            var results = await Data.Multiquery(FqlQueries.GetPostComments(postId, null, false));
            var read = Assert.Single((List<Comment>)results[0], c => c.Id == id);
            Assert.Equal(text, read.Fql_Text);
            Assert.Contains((List<User>)results[2], u => u.UserId == Me);

            // A like is answered with a bare true, which reaches the caller as a BooleanResponse.
            var liked = new TaskCompletionSource<BooleanResponse>();
            Data.Post<BooleanResponse>(id + "/likes", (r, error, handled) => liked.SetResult(r));
            Assert.True((await liked.Task).Result);
        }

        [Fact]
        public async Task RestAndGraphErrorsReachTheCallerAsTheirExceptions()
        {
            await SignIn("alex.morgan@example.com", "trailmix42");

            // The awaited task throws the data layer's FacebookRestException carrying the server's
            // error code as a string.
            var restError = await Assert.ThrowsAsync<FacebookRestException>(() => Data.Query<List<User>>("SELECT name FROM no_such_table"));
            Assert.Equal("601", restError.ErrorCode);

            var graphError = new TaskCompletionSource<Facebook.Notification.Models.GraphApiAlbum>();
            // GraphGet reports through the task source it is given, so a graph error faults that
            // task.
            Data.GraphGet("/999999999?fields=photos", graphError);
            await Assert.ThrowsAsync<FacebookGraphException>(() => graphError.Task);
        }

        [Fact]
        public async Task AnInvalidAccessTokenRaisesPasswordChangedAndIsHandled()
        {
            await SignIn("alex.morgan@example.com", "trailmix42");
            // Restarting with new UserSettings that hold a bad token, while keeping the signed-in
            // app settings, makes the next request fail authentication.
            Data.StartService(new UserSettings { DecryptedAccessToken = "expired" }, Data.AppSettings, null);
            var raised = false;
            EventHandler onPasswordChanged = (sender, e) => raised = true;
            Data.PasswordChanged += onPasswordChanged;

            var reply = new TaskCompletionSource<Tuple<Exception, bool>>();
            // The handled flag must come back true: the data layer dealt with the token error
            // itself by raising PasswordChanged, but the error still reaches the caller.
            Data.Post<BooleanResponse>("pages.AddFan", new Dictionary<string, string> { { "page_id", "1" } }, (r, error, handled) => reply.SetResult(Tuple.Create(error, handled)));
            var result = await reply.Task;
            Data.PasswordChanged -= onPasswordChanged;

            Assert.IsType<FacebookRestException>(result.Item1);
            Assert.True(result.Item2);
            Assert.True(raised);
        }

        [Fact]
        public async Task BatchOfTwoRequestsAnswersEachInOrder()
        {
            await SignIn("alex.morgan@example.com", "trailmix42");

            // The second is the multiquery a scheduled request sends: its queries hold quotes.
            var feedQueries = FqlQueries.GetFeed(FeedType.HomeNews, Me, 3);
            // The first request fetches user 100001; the second wraps the three-post feed
            // multiquery.
            var responses = (await Data.BatchQuery(
                new[] { new BatchRequest("GET", string.Empty, Me, string.Empty), new BatchRequest(feedQueries, new Dictionary<string, string>()) },
                new Dictionary<string, string>())).ToList();

            Assert.Equal(2, responses.Count);
            Assert.All(responses, r => Assert.Equal(200, r.Code));
            Assert.Contains("Alex Morgan", responses[0].Body);
            // The second body is decoded with the same queries that built it, and its first result
            // set must hold exactly the three posts asked for.
            Assert.Equal(3, ((List<Post>)JSONHelper.DeserializeFqlMultiquery(responses[1].Body, feedQueries)[0]).Count);
        }

        /// <summary>The app's sign-in: a machine id for this device first, then auth.login.</summary>
        private static async Task<Exception> SignIn(string email, string password)
        {
            var appSettings = new AppSettings();
            // The service is started twice: first so GetMachineId has a running service, then
            // again so the login runs with settings holding the returned machine id.
            Data.StartService(new UserSettings(), appSettings, null);
            var machineId = new TaskCompletionSource<string>();
            // Only the id is passed on; any error from the machine-id call is dropped.
            Data.GetMachineId("device-1", (id, error) => machineId.SetResult(id));
            appSettings.MachineId = await machineId.Task;
            Data.StartService(new UserSettings(), appSettings, null);

            var done = new TaskCompletionSource<Exception>();
            Data.Login(email, password, true, error => done.SetResult(error));
            return await done.Task;
        }
    }
}
