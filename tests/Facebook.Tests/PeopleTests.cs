/*
 * Drives the app through a Handset: each test opens a page route, casts the page's view model,
 * runs commands or menu items by name with string arguments, and checks the view model against
 * fixed profile ids and against rows returned by Rows. Every test starts from SignedIn. Where a
 * test works a view model directly, it does so inside Handset.Dispatcher.Invoke, and in one case
 * follows it with Settle so that queued work has finished before the asserts read the results.
 */
using System.Linq;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xunit;

using static Facebook.Tests.TestPhone;

namespace Facebook.Tests
{
    public class PeopleTests
    {
        /// <summary>
        /// Resumes the handset and signs in. When the authentication service already reports a
        /// logged-in user, the home page is opened first; TestPhone.SignIn runs in both cases.
        /// </summary>
        private static Handset SignedIn()
        {
            var phone = TestPhone.Resume();
            if (Facebook.Common.UI.Services.AuthenticationService.Instance.HasUserLoggedIn)
            {
                // Back to the home page rather than signing in again over the session.
                phone.Open("/Views/Home.xaml");
            }
            TestPhone.SignIn(phone);
            return phone;
        }

        [Fact]
        public void FriendsProfileShowsTimelineFriendsLikesSubscribersAndTaggedPhotos()
        {
            var phone = SignedIn();
            phone.Open("/Views/Profile/Profile.xaml?id=100002");
            var profile = (ProfileVm)phone.ViewModel;
            Assert.Equal("Blair Chen", profile.User.Name);
            Assert.Equal(FriendStatus.AlreadyFriends, profile.FriendStatus);
            Assert.Equal("blair.chen@example.com", profile.ContactInfo.Email);
            // The profile feed is grouped, so SelectMany flattens the groups before looking for
            // the post id.
            Assert.Contains(profile.Feed.SelectMany(g => g), p => p.PostId == "100002_300001");

            phone.Open("/Views/Profile/Friends.xaml?id=100002");
            // Names are sorted before the comparison, so the order in which the view model lists
            // friends does not matter.
            Assert.Equal(new[] { "Alex Morgan", "Casey Rivera", "Finley Brooks" }, ((FriendsVm)phone.ViewModel).Friends.Friends.Select(f => f.Name).OrderBy(n => n));
            phone.Open("/Views/Profile/Likes.xaml?id=100002");
            // Assert.Single checks that the list holds exactly one page and returns that page for
            // the name check.
            Assert.Equal("Northwind Books", Assert.Single(((PageListVm)phone.ViewModel).Pages).Name);
            phone.Open("/Views/Profile/Subscribers.xaml?id=100002");
            Assert.Equal("100001", Assert.Single(((SubscriptionsVm)phone.ViewModel).Subscribers).UserId);
            // Photos and albums are read for a different profile than the pages before it, and
            // each list must hold exactly one item.
            phone.Open("/Views/Profile/Photos.xaml?id=100003");
            var photos = (UserPhotosVm)phone.ViewModel;
            Assert.Equal("100001_520002", Assert.Single(photos.Photos).PhotoId);
            Assert.Equal("Mobile Uploads", Assert.Single(photos.Albums).Name);
        }

        [Fact]
        public void AddConfirmPokeUnfriendAndIgnoreFromTheProfileChangeTheStandInTables()
        {
            var phone = SignedIn();
            phone.Open("/Views/Profile/Profile.xaml?id=100007");
            Assert.True(((ProfileVm)phone.ViewModel).CanSendOrAcceptFriendRequest);
            // With CanSendOrAcceptFriendRequest true, the command must leave exactly one
            // friend_request row from the signed-in id 100001 to 100007.
            phone.Call("SendOrAcceptFriendRequest");
            Assert.Single(Rows("SELECT uid_to FROM friend_request WHERE uid_from = 100001 AND uid_to = 100007"));

            phone.Open("/Views/Profile/Profile.xaml?id=100008");
            Assert.Equal(FriendStatus.CanConfirmFriendsRequest, ((ProfileVm)phone.ViewModel).FriendStatus);
            // On a profile in CanConfirmFriendsRequest, the same command accepts instead of
            // sending. The OR query covers both directions and must match two rows, and the status
            // must switch to AlreadyFriends.
            phone.Call("SendOrAcceptFriendRequest");
            Assert.Equal(2, Rows("SELECT uid1 FROM friend WHERE (uid1 = 100001 AND uid2 = 100008) OR (uid1 = 100008 AND uid2 = 100001)").Count);
            Assert.Equal(FriendStatus.AlreadyFriends, ((ProfileVm)phone.ViewModel).FriendStatus);
            // Poke and Unfriend are menu entries rather than Call targets. After Unfriend, no
            // friend row may remain in either direction, and the status falls back to
            // AreNotFriends.
            phone.Menu("Poke");
            Assert.Single(Rows("SELECT uid_to FROM poke WHERE uid_from = 100001 AND uid_to = 100008"));
            phone.Menu("Unfriend");
            Assert.Empty(Rows("SELECT uid1 FROM friend WHERE (uid1 = 100001 AND uid2 = 100008) OR (uid1 = 100008 AND uid2 = 100001)"));
            Assert.Equal(FriendStatus.AreNotFriends, ((ProfileVm)phone.ViewModel).FriendStatus);

            phone.Open("/Views/Profile/Profile.xaml?id=100010");
            // Ignoring the request from 100010 must remove it without creating a friend row, and
            // the status must end as AreNotFriends.
            phone.Call("IgnoreFriendRequest");
            Assert.Empty(Rows("SELECT uid_from FROM friend_request WHERE uid_from = 100010"));
            Assert.Empty(Rows("SELECT uid1 FROM friend WHERE uid1 = 100010"));
            Assert.Equal(FriendStatus.AreNotFriends, ((ProfileVm)phone.ViewModel).FriendStatus);
        }

        [Fact]
        public void FriendsPageGroupsByNameAndOnlineStatusSearchesFiltersAndKeepsRecentFriends()
        {
            var phone = SignedIn();
            phone.Open("/Views/Friends.xaml");
            // On this page the view model is the FriendsService object itself.
            var friends = (FriendsService)phone.ViewModel;
            // Groups are keyed by lowercase letters, as the "b" key shows.
            Assert.Contains(friends.GroupedFriends.Single(g => g.Key == "b"), u => u.Name == "Blair Chen");
            Assert.Equal("Devon Patel", friends.OnlineFriends.GetFavourites().First().Name);
            // Take(2) checks only that FriendsByStatus begins with 100002 and then 100003; the
            // rest of the order is not checked.
            Assert.Equal(new[] { "100002", "100003" }, friends.FriendsByStatus.Take(2).Select(u => u.UserId));

            // The mixed-case query "rIV" must still match exactly one friend, so the search
            // ignores case.
            Assert.Equal("Casey Rivera", Assert.Single(friends.Search("rIV")).Name);
            // Filter fills SearchResults with the single match. ResetFilter sets it back to null,
            // not to an empty list.
            phone.Call("Filter", "Patel");
            Assert.Equal("100004", Assert.Single(friends.SearchResults).UserId);
            phone.Call("ResetFilter");
            Assert.Null(friends.SearchResults);

            // AddRecentFriends runs on the dispatcher. Of the two ids passed, only 100005 may
            // appear in RecentFriends; 100777 must not show up.
            Handset.Dispatcher.Invoke(() => friends.AddRecentFriends(new System.Collections.Generic.List<string> { "100005", "100777" }));
            Assert.Equal("100005", Assert.Single(friends.RecentFriends, u => u.UserId == "100005" || u.UserId == "100777").UserId);
        }

        [Fact]
        public void AFriendListFromHomeShowsItsMembersAndOnlyTheirPosts()
        {
            var phone = SignedIn();
            // The list is picked by name from the home view model, and its id fills the
            // FriendListDetail route format.
            var list = ((HomePageVm)phone.ViewModel).FriendLists.Single(l => l.Name == "Hiking Crew");
            phone.Open(string.Format(Facebook.Common.Constants.Pages.FriendListDetail, list.FriendListId));
            var vm = (FriendListVm)phone.ViewModel;
            // The feed is still loading after Open, so Until waits for the first post before any
            // assert.
            Until(phone, () => vm.Feed.Count > 0);

            Assert.Equal("Hiking Crew", vm.FriendListInfo.Name);
            var members = vm.Members.Select(m => m.UserId).OrderBy(id => id).ToArray();
            Assert.Equal(new[] { "100003", "100004", "100005" }, members);
            // The part of each post id before the underscore must be a member id. For example, a
            // post "100003_300003" passes because 100003 is a member.
            Assert.All(vm.Feed, post => Assert.Contains(post.PostId.Split('_')[0], members));
        }

        [Fact]
        public void BirthdaysPivotGroupsFriendsByMonthStartingThisMonth()
        {
            var phone = SignedIn();
            // selectedPivot=1 opens the birthday pivot.
            phone.Open("/Views/Friends.xaml?selectedPivot=1");
            var birthdays = ((BirthdayListVm)phone.ViewModel).GroupedBirthdays.ToList();
            // There must be twelve groups, one per month, starting with the current month. The key
            // is compared, ignoring case, with today's month name formatted by the current
            // culture.
            Assert.Equal(12, birthdays.Count);
            Assert.Equal(System.DateTime.Today.ToString("MMMM"), birthdays[0].Key, true);
            Assert.Contains(birthdays.Single(g => g.Key == "September"), u => u.Name == "Blair Chen");
            Assert.Contains(birthdays.Single(g => g.Key == "June"), u => u.Name == "Casey Rivera");
        }

        [Fact]
        public void SearchPageFindsPeopleOnTheNetworkAndAmongFriends()
        {
            var phone = SignedIn();
            phone.Open("/Views/Search.xaml");
            // Query sets the text and Load(false) runs the search. "chen" must give the same
            // single id in both the everyone and the friend lists, with no more results to page
            // in.
            phone.Call("Query", "chen");
            phone.Call("Load", "false");
            var search = (SearchVm)phone.ViewModel;
            Assert.Equal("100002", Assert.Single(search.EveryoneResults).UserId);
            Assert.Equal("100002", Assert.Single(search.FriendResults).UserId);
            Assert.False(search.HasMoreEveryone);

            phone.Call("Query", "Harper");
            phone.Call("Load", "false");
            // A match on the network who is not a friend leaves FriendResults empty and sets
            // FriendStatus to the no-results message.
            Assert.Equal("Harper Quinn", Assert.Single(search.EveryoneResults).Name);
            Assert.Empty(search.FriendResults);
            Assert.Equal(StringLibrary.MessageNoResults, search.FriendStatus);
        }

        [Fact]
        public void HeaderSearchAsksUbersearchAndTellsWhenNothingIsFound()
        {
            var phone = SignedIn();
            phone.Open("/Views/Home.xaml");
            // The dotted name reaches into the nested LoggedInUserVm. "Harbor" must give one
            // result; "zzqq" must give none and set the no-search-results label.
            phone.Call("LoggedInUserVm.Search", "Harbor");
            var user = ((HomePageVm)phone.ViewModel).LoggedInUserVm;
            Assert.Single(user.SearchResults);
            phone.Call("LoggedInUserVm.Search", "zzqq");
            Assert.Empty(user.SearchResults);
            Assert.Equal(StringLibrary.LabelNoSearchResults, user.SearchStatus);
            phone.Call("LoggedInUserVm.ResetSearch");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TimelineKeepsAFreshCachedFeedAndReloadsAnExpiredOne(bool expired)
        {
            // Runs twice. With a fresh cache, Load(false) must keep the same feed instance. With
            // the entry backdated, it must build a new feed that still holds the same post.
            var phone = SignedIn();
            phone.Open("/Views/Profile/Profile.xaml?id=100003");
            var timeline = ((ProfileVm)phone.ViewModel).FeedVm;
            var feed = timeline.Feed;
            Assert.Contains(feed.SelectMany(g => g), p => p.PostId == "100003_300003");
            if (expired)
            {
                // The current feed is stored again under the timeline's CacheKey with an expiry
                // one minute in the past, which makes the cached entry stale.
                Cache.Current.Set(timeline.CacheKey, feed, System.DateTime.UtcNow.AddMinutes(-1));
            }

            phone.Call("FeedVm.Load", "false");
            // Reference equality tells reuse from reload: the feed is the same object only when
            // the cache was not expired.
            Assert.Equal(!expired, ReferenceEquals(feed, timeline.Feed));
            Assert.Contains(timeline.Feed.SelectMany(g => g), p => p.PostId == "100003_300003");
        }

        [Fact]
        public void ProfileOfARequestAcceptedOnTheRequestsListIsNotShownFromItsCache()
        {
            var phone = SignedIn();
            phone.Open("/Views/Profile/Profile.xaml?id=100009");
            Assert.Equal(FriendStatus.CanConfirmFriendsRequest, ((ProfileVm)phone.ViewModel).FriendStatus);
            // A separate RequestsPageVm accepts the request on the dispatcher, with Settle after
            // each step. Reopening the profile must then show AlreadyFriends rather than the
            // CanConfirmFriendsRequest status seen on the first visit.
            var requests = new RequestsPageVm();
            Handset.Dispatcher.Invoke(() => requests.Load(true));
            phone.Settle();
            Handset.Dispatcher.Invoke(() => requests.AcceptRequest("100009", null));
            phone.Settle();

            phone.Open("/Views/Profile/Profile.xaml?id=100009");
            Assert.Equal(FriendStatus.AlreadyFriends, ((ProfileVm)phone.ViewModel).FriendStatus);
        }

        [Fact]
        public void FriendsOfAProfileAreReadBackFromTheSignedInUsersCache()
        {
            var phone = SignedIn();
            phone.Open("/Views/Profile/Friends.xaml?id=100004");
            Handset.Dispatcher.Invoke(() =>
            {
                // A second FriendsVm for the same user, loaded without refresh after the page has
                // loaded, must come back at once with IsLoading false and the two friend names
                // already filled in.
                var again = new FriendsVm { UserId = "100004" };
                again.Load(false);
                Assert.False(again.IsLoading);
                Assert.Equal(new[] { "Alex Morgan", "Casey Rivera" }, again.Friends.Friends.Select(f => f.Name).OrderBy(n => n));
            });
        }

        /// <summary>
        /// Each list page is opened with the non-numeric id "7x". The resulting server error must
        /// set DataLoadFailed and leave IsLoading false.
        /// </summary>
        [Theory]
        [InlineData("/Views/Profile/Likes.xaml?id=7x")]
        [InlineData("/Views/Profile/Photos.xaml?id=7x")]
        public void AnErrorFromTheServerMarksTheListLoadFailed(string page)
        {
            var phone = SignedIn();
            phone.Open(page);
            var list = (LoadableViewModel)phone.ViewModel;
            Assert.True(list.DataLoadFailed);
            Assert.False(list.IsLoading);
        }
    }
}
