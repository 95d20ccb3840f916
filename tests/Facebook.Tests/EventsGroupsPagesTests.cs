/*
 * Checks events, groups and pages as the signed-in user sees them, driving the shared handset
 * through the static import of TestPhone. Each test signs in with SignedIn, opens a view by URI
 * with query parameters, invokes view-model members by name through Call, and then inspects the
 * view model's collections. Where an action changes server data, Rows reads it back with FQL, so
 * the test checks that the change was stored and not just shown.
 */
using System;
using System.Linq;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;
using Facebook.Views;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xunit;

using static Facebook.Tests.TestPhone;

namespace Facebook.Tests
{
    public class EventsGroupsPagesTests
    {
        [Fact]
        public void EventsPageListsUpcomingEventsAndDetailAndSearchShowAnEvent()
        {
            var phone = SignedIn();
            phone.Open("/Views/Events.xaml");
            phone.Call("Load", "true");
            var events = ((EventListVm)phone.ViewModel).Events;
            // Each listed event carries the user's answer and whether it can still be changed;
            // event 410005 must be absent from the list.
            Assert.Contains(events, e => e.EventId == "410001" && e.Rsvp == RsvpType.Maybe && e.CanRespond);
            Assert.Contains(events, e => e.EventId == "410002" && e.Rsvp == RsvpType.Attending && !e.CanRespond);
            Assert.DoesNotContain(events, e => e.EventId == "410005");

            phone.Open("/Views/EventDetail.xaml?id=410001");
            var detail = (EventDetailVm)phone.ViewModel;
            Assert.Equal("Lake Union Summer Picnic", detail.Event.Name);
            // The guest lists are compared as ordered sequences, so both the names and their order
            // must match.
            Assert.Equal(new[] { "Blair Chen", "Casey Rivera" }, detail.Attending.Select(u => u.Name));
            Assert.Equal("Devon Patel", Assert.Single(detail.Declined).Name);
            Assert.Equal("Emery Walsh", Assert.Single(detail.NoReply).Name);
            // The summary total counts every invitee: two attending, one declined, one with no
            // reply and the user's own Maybe answer make five.
            Assert.Equal(5, detail.Summary.Total);
            Assert.Contains(detail.Feed, p => p.PostId == "410001_300008");
            // Showing the invitees, loading their Maybe list and showing them again must leave the
            // event's own answer at Maybe.
            phone.Call("ShowInvitees");
            phone.Call("Invitees.LoadMaybe");
            phone.Call("ShowInvitees");
            Assert.Equal(RsvpType.Maybe, detail.Event.Rsvp);

            phone.Open("/Views/EventSearch.xaml");
            phone.Call("Query", "trail");
            phone.Call("Load", "true");
            // The search is run by setting Query and then loading; exactly these two events must
            // come back, in this order.
            Assert.Equal(new[] { "Lake 22 Trail Work Party", "Morning Trail Run" }, ((EventSearchVm)phone.ViewModel).EventResults.Select(e => e.Name));
        }

        [Fact]
        public void UpcomingEventsFallIntoTodayTomorrowThisMonthAndLater()
        {
            var phone = SignedIn();
            phone.Open("/Views/Events.xaml");
            phone.Call("Load", "true");
            // The groups are today, tomorrow, later this month and later, in that order, so an
            // index picks a group.
            var groups = ((EventListVm)phone.ViewModel).GroupedEvents.ToList();
            Func<int, string[]> ids = i => groups[i].Select(e => e.EventId).ToArray();

            Assert.Contains("410002", ids(0));
            Assert.Contains("410003", ids(1));
            var picnic = groups.SelectMany(g => g).Single(e => e.EventId == "410001");
            // The picnic's group depends on the month the test runs in: index 2 when it starts
            // this month, otherwise index 3.
            Assert.Contains("410001", ids(picnic.StartTime.Month == DateTime.Now.Month ? 2 : 3));
            Assert.Contains("410004", ids(3));
            // Four matches in total across all groups shows that none of the four events appears
            // twice and none was dropped.
            Assert.Equal(4, groups.Sum(g => g.Count(e => e.EventId.StartsWith("41000"))));
        }

        [Fact]
        public void EventsReadBackFromThePhoneKeepTheAnswerAndThePlace()
        {
            var phone = SignedIn();
            phone.Open("/Views/Events.xaml");
            phone.Call("Load", "true");
            // Invalidating the cached list makes the reopened page read the events saved on the
            // phone, so the answer and location must survive that round trip.
            Cache.Current.Invalidate("Events_100001");

            phone.Open("/Views/Events.xaml");
            var picnic = ((EventListVm)phone.ViewModel).Events.Single(e => e.EventId == "410001");
            Assert.Equal(RsvpType.Maybe, picnic.Rsvp);
            Assert.Equal("Gas Works Park", picnic.Location);
        }

        [Theory]
        [InlineData("RsvpAttending", RsvpType.Attending, "attending")]
        [InlineData("RsvpMaybe", RsvpType.Maybe, "unsure")]
        [InlineData("RsvpDeclined", RsvpType.Declined, "declined")]
        public void AnAnswerMovesTheUserToThatGuestList(string answer, RsvpType rsvp, string status)
        {
            var phone = SignedIn();
            phone.Open("/Views/EventDetail.xaml?id=410003");
            phone.Call(answer);

            var detail = (EventDetailVm)phone.ViewModel;
            Assert.Equal(rsvp, detail.Event.Rsvp);
            // Each guest list is paired with its answer, so the assertion shows the user in
            // exactly one list and that list is the one chosen.
            var lists = new[] { (RsvpType.Attending, detail.Attending), (RsvpType.Maybe, detail.Maybe), (RsvpType.Declined, detail.Declined), (RsvpType.NoReply, detail.NoReply) };
            Assert.Equal(new[] { rsvp }, lists.Where(l => l.Item2.Any(u => u.UserId == "100001")).Select(l => l.Item1));
            // The answer must also be stored on the server, where it appears as attending, unsure
            // or declined.
            Assert.Equal(status, (string)Assert.Single(Rows("SELECT rsvp_status FROM event_member WHERE eid = 410003 AND uid = 100001"))["rsvp_status"]);
        }

        [Fact]
        public void InviteesComeFiftyAtATimeForEachAnswer()
        {
            var phone = SignedIn();
            phone.Open("/Views/EventDetail.xaml?id=410004");
            phone.Call("ShowInvitees");
            var invitees = ((EventDetail)phone.Page).Invitees;
            // The first page holds 50 of the 55 invitees; InvitesCount shows the full total with a
            // leading space and parentheses.
            Assert.Equal(50, invitees.Invitees.Count);
            Assert.Equal(" (55)", invitees.InvitesCount);
            phone.Call("Invitees.NextPage");
            // NextPage appends the remaining five; Distinct counts each user once even if one were
            // repeated.
            Assert.Equal(55, invitees.Invitees.Select(u => u.UserId).Distinct().Count());
            var firstPage = invitees.Invitees.Take(50).Select(u => u.UserId).ToList();
            // Loading with true starts again from the first page instead of appending to the list.
            phone.Call("Invitees.Load", "true");
            Assert.Equal(firstPage, invitees.Invitees.Select(u => u.UserId));

            phone.Call("Invitees.LoadAttending");
            Assert.Equal(50, invitees.Attending.Count);
            // Two NextPage calls are made for 52 attendees, one more than a first page of 50
            // needs; the distinct count must still be 52.
            phone.Call("Invitees.NextPage");
            phone.Call("Invitees.NextPage");
            Assert.Equal(52, invitees.Attending.Select(u => u.UserId).Distinct().Count());

            phone.Call("Invitees.LoadMaybe");
            phone.Call("Invitees.LoadDeclined");
            phone.Call("Invitees.LoadNoReply");
            Assert.Equal("Alex Morgan", Assert.Single(invitees.Maybe).Name);
            Assert.Equal("Casey Rivera", Assert.Single(invitees.Declined).Name);
            Assert.Equal("Finley Brooks", Assert.Single(invitees.NoReply).Name);
        }

        [Fact]
        public void APostFromTheEventsComposerGoesBackToTheEvent()
        {
            var phone = SignedIn();
            phone.Open("/Views/EventDetail.xaml?id=410001");
            phone.Open("/Views/NewPost.xaml?FeedType=EventFeed&FeedUserId=410001");
            // A post sent from a composer opened with FeedType EventFeed and an event id must
            // navigate back to that event's detail page.
            phone.Call("Send", "Bringing snacks");
            Assert.IsType<EventDetail>(phone.Page);
            Assert.Equal("410001", ((EventDetailVm)phone.ViewModel).Event.EventId);
        }

        [Fact]
        public void AnEventThatIsGoneShowsTheLoadFailure()
        {
            var phone = SignedIn();
            phone.Open("/Views/EventDetail.xaml?id=419999");
            var detail = (EventDetailVm)phone.ViewModel;
            // For a missing event, the view model sets DataLoadFailed, leaves Event null and puts
            // the load-failed message where the attending status would show.
            Assert.True(detail.DataLoadFailed);
            Assert.Null(detail.Event);
            Assert.Equal(StringLibrary.MessageLoadFailed, detail.AttendingStatus);

            var reports = new System.Collections.Generic.List<bool>();
            // OnLoadComplete is set on the dispatcher that owns the view model; the reload must
            // report exactly once, with false.
            Handset.Dispatcher.Invoke(() => detail.OnLoadComplete = reports.Add);
            phone.Call("Load", "true");
            Assert.Equal(new[] { false }, reports);
        }

        [Fact]
        public void GroupPageShowsTheGroupFeedAndItsMembers()
        {
            var phone = SignedIn();
            phone.Open("/Views/Groups/GroupDetail.xaml?id=400001");
            var group = (GroupVm)phone.ViewModel;
            Assert.Equal("Cascade Trail Runners", group.GroupInfo.Name);
            Assert.Contains(group.Feed, p => p.PostId == "400001_300007");

            phone.Open("/Views/Groups/GroupMembers.xaml?id=400001");
            var members = (GroupDetailsVm)phone.ViewModel;
            Assert.Equal(new[] { "Alex Morgan", "Casey Rivera", "Devon Patel" }, members.Members.Select(u => u.Name));
            // The label is the localized members format with the member count filled in.
            Assert.Equal(string.Format(StringLibrary.MembersCount, 3), members.MemberCountLabel);

            // Two forced loads queued back to back must not duplicate members; after settling, the
            // list must still be the same three names.
            Handset.Dispatcher.Invoke(() => { members.Load(true); members.Load(true); });
            phone.Settle();
            Assert.Equal(new[] { "Alex Morgan", "Casey Rivera", "Devon Patel" }, members.Members.Select(u => u.Name));
        }

        [Fact]
        public void PageDetailShowsThePageWithItsTimelineAndInfoAndSearchFindsIt()
        {
            var phone = SignedIn();
            phone.Open("/Views/Pages/PageDetail.xaml?id=200003");
            var page = (PageVm)phone.ViewModel;
            Assert.Equal("Cascade Trail Conservancy", page.Page.Name);
            Assert.True(page.CurrentUserIsFan);
            Assert.True(page.Page.IsLoggedInUserContentAdmin);
            Assert.Contains(page.Feed.SelectMany(g => g), p => p.PostId == "200003_300011");
            // The status box is collapsed on this page's detail view.
            Assert.Equal(System.Windows.Visibility.Collapsed, page.StatusVisibility);
            // Two toggles land on WallPosts, which must leave out post 200003_300011 that the
            // default view showed.
            phone.Call("TogglePostFilter");
            phone.Call("TogglePostFilter");
            Assert.Equal(PostFilter.WallPosts, page.PostFilter);
            Assert.DoesNotContain(page.Feed.SelectMany(g => g), p => p.PostId == "200003_300011");

            phone.Open("/Views/Pages/PageInfo.xaml?id=200001");
            var info = (PageInfoVm)phone.ViewModel;
            Assert.Equal("Harbor Coffee", info.Page.Name);
            Assert.Equal("Casey Rivera", Assert.Single(info.FanFriends).Name);

            phone.Open("/Views/PageSearch.xaml");
            phone.Call("Query", "books");
            phone.Call("Load", "true");
            Assert.Equal("Northwind Books", Assert.Single(((PageSearchVm)phone.ViewModel).PageResults).Name);
        }

        [Fact]
        public void LikeAndUnlikeAPageChangeItsFans()
        {
            var phone = SignedIn();
            phone.Open("/Views/Pages/PageDetail.xaml?id=200002");
            var page = (PageVm)phone.ViewModel;
            Assert.False(page.CurrentUserIsFan);
            // The fan count is taken before the like, so the changes can be checked relative to
            // it.
            var fans = page.Page.FanCount;

            // AddPage must make the user a fan, turn off CanAddPage, raise FanCount by one and add
            // a page_fan row; RemovePage must undo all four.
            phone.Call("AddPage");
            Assert.True(page.CurrentUserIsFan);
            Assert.False(page.CanAddPage);
            Assert.Equal(fans + 1, page.Page.FanCount);
            Assert.Single(Rows("SELECT uid FROM page_fan WHERE page_id = 200002 AND uid = 100001"));

            phone.Call("RemovePage");
            Assert.False(page.CurrentUserIsFan);
            Assert.True(page.CanAddPage);
            Assert.Equal(fans, page.Page.FanCount);
            Assert.Empty(Rows("SELECT uid FROM page_fan WHERE page_id = 200002 AND uid = 100001"));
        }
    }
}
