/*
 * Tests the notifications, friend-request and messages jewels and the conversation pages. Each
 * view model is checked against its own state and against Rows queries that read the server's
 * tables directly; SignedIn and Rows come from TestPhone through the static using. Poll runs the
 * header service's update as its timer would. NewThread creates a thread from the new-message page
 * and finds it by its snippet, which must match exactly one thread. Some tests drop Cache.Current
 * entries so the app falls back to its disk copies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Common.UI;
using Facebook.Extensions;
using Facebook.Localization;
using Facebook.Models.Messaging;
using Facebook.Services;
using Facebook.ViewModels;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Xunit;

using static Facebook.Tests.TestPhone;

namespace Facebook.Tests
{
    public class MessagesTests
    {
        /// <summary>The header's poll, as its timer ticks.</summary>
        private static void Poll(Handset phone)
        {
            // Update runs on the dispatcher, as a timer tick would, and Settle waits for its
            // requests to finish.
            Handset.Dispatcher.Invoke(() => ServiceLocator.HeaderService.Update());
            phone.Settle();
        }

        /// <summary>Sends a new message to two friends from the new-message page; gives the new thread's id.</summary>
        private static string NewThread(Handset phone, string text)
        {
            phone.Open("/Views/NewMessage.xaml");
            phone.Call("AddRecipient", "100002");
            phone.Call("AddRecipient", "100004");
            phone.Call("Message", text);
            // CreateNewMessage returns a Task<bool> that must be true. The thread id is then
            // looked up by the sent text, placed inside quotes in the query as it is.
            Assert.True(((Task<bool>)phone.Call("CreateNewMessage")).Result);
            return (string)Assert.Single(Rows("SELECT thread_id FROM unified_thread WHERE snippet = '" + text + "'"))["thread_id"];
        }

        [Fact]
        public void JewelsShowNotificationsAndRequestsMarkThemSeenAndThePollCountsThem()
        {
            var phone = SignedIn();
            var user = ViewModelLocator.CurrentUserViewModel;
            Poll(phone);
            // Each count the header shows is compared with a direct count of unseen rows. The last
            // assert makes sure the seeded data has some to count.
            Assert.Equal(Rows("SELECT notification_id FROM notification WHERE recipient_id = me() AND is_unseen = 1").Count, user.UnseenNotificationsCount);
            Assert.Equal(Rows("SELECT uid_from FROM friend_request WHERE uid_to = me() AND unread = 1").Count, user.UnseenFriendRequestCount);
            Assert.Equal(Rows("SELECT thread_id FROM unified_thread WHERE has_tags('inbox') AND unseen = 1").Count, user.UnseenMessagesCount);
            Assert.True(user.UnseenNotificationsCount > 0 && user.UnseenFriendRequestCount > 0);

            phone.Open("/Views/Jewels.xaml?id=3&isRefresh=true");
            var notifications = (NotificationListVm)phone.ViewModel;
            Assert.Contains(notifications.Notifications, n => n.Id == "580002" && n.IsUnread && n.Sender == "Casey Rivera");
            // Opening the notifications jewel marks all notifications seen, so the header count
            // drops to 0, while each notification can still be unread.
            Assert.Equal(0, user.UnseenNotificationsCount);
            var unread = notifications.UnreadCount;
            // Tapping one notification lowers UnreadCount by one and clears is_unread on the
            // server.
            phone.Call("TapNotification", "580002");
            Assert.Equal(unread - 1, notifications.UnreadCount);
            Assert.False((bool)Rows("SELECT is_unread FROM notification WHERE notification_id = 580002")[0]["is_unread"]);

            phone.Open("/Views/Jewels.xaml?id=1");
            var requests = (RequestsPageVm)phone.ViewModel;
            Assert.Contains(requests.Requests, r => r.UserId == "100006" && r.Name == "Finley Brooks");
            // Opening the requests jewel zeroes the unseen request count.
            Assert.Equal(0, user.UnseenFriendRequestCount);
            phone.Call("Accept", "100006");
            Assert.DoesNotContain(requests.Requests, r => r.UserId == "100006");
            // The friend table holds an accepted friendship in both directions, hence two rows,
            // and the request row is gone.
            Assert.Equal(2, Rows("SELECT uid1 FROM friend WHERE (uid1 = 100001 AND uid2 = 100006) OR (uid1 = 100006 AND uid2 = 100001)").Count);
            Assert.Empty(Rows("SELECT uid_from FROM friend_request WHERE uid_from = 100006"));
        }

        [Fact]
        public void MessagesJewelListsThreadsNewestFirstAndMarksArchivesAndUnsubscribes()
        {
            var phone = SignedIn();
            var threadId = NewThread(phone, "Carpool to the trailhead?");
            phone.Open("/Views/Jewels.xaml?id=2&isRefresh=true");
            var messages = (MessagePageVm)phone.ViewModel;
            var threads = messages.Threads.ToList();
            // The thread just created is the newest, so it must come first in a list ordered by
            // EpochTimestamp, newest first.
            Assert.Equal(threadId, threads[0].ThreadId);
            Assert.Equal(threads.OrderByDescending(t => t.EpochTimestamp).Select(t => t.ThreadId), threads.Select(t => t.ThreadId));
            Assert.Contains(threads, t => t.ThreadId == "t_id.560002" && !t.ContainsUnread && t.UnreadCount == 0 && t.Title == "Picnic planning");

            phone.Call("ToggleReadStatus", threadId);
            // threads is a copy of the list taken before the toggle, yet threads[0] sees the
            // change, so the toggle updates the listed thread in place.
            Assert.True(threads[0].ContainsUnread);
            Assert.True((bool)Rows("SELECT unread FROM unified_thread WHERE thread_id = '" + threadId + "'")[0]["unread"]);
            phone.Call("ToggleReadStatus", threadId);
            Assert.False(threads[0].ContainsUnread);

            phone.Call("Unsubscribe", threadId);
            Assert.False((bool)Rows("SELECT is_subscribed FROM unified_thread WHERE thread_id = '" + threadId + "'")[0]["is_subscribed"]);
            // With the memory copy of the list gone, archiving still takes the thread out of the disk copy.
            var cacheKey = MessagePageVm.GetCacheKey(messages.Folder, "100001");
            // The cache key is built from the folder and the user id, the same way the page builds
            // it.
            Cache.Current.Invalidate(cacheKey);
            phone.Call("Archive", threadId);
            Assert.DoesNotContain(messages.Threads, t => t.ThreadId == threadId);
            Assert.True((bool)Rows("SELECT archived FROM unified_thread WHERE thread_id = '" + threadId + "'")[0]["archived"]);
            // TryReadCache must still find the disk list, and the archived thread must be missing
            // from it.
            Assert.True(IsoStorageFileExtensions.TryReadCache(cacheKey, "100001", out List<UnifiedThread> onDisk, out System.DateTime _));
            Assert.DoesNotContain(onDisk, t => t.ThreadId == threadId);
        }

        [Fact]
        public void ConversationRepliesWithTextAndPhotoAddsPeopleLeavesAndShowsThePhotos()
        {
            var phone = SignedIn();
            phone.Open("/Views/MessageDetail.xaml?ThreadId=t_id.560002");
            var conversation = (ThreadDetailVm)phone.ViewModel;
            // The seeded thread begins with two messages around an "added" action built from the
            // localized format and two names.
            Assert.Equal(
                new[] { "I'll bring the grill.", string.Format(StringLibrary.MessagingAddedToTheConversation, "Casey Rivera", "Devon Patel"), "I've got drinks covered." },
                conversation.MessagesAndActions.Take(3).Select(e => e.Message));

            phone.Call("Message", "Count me in.");
            Assert.True(((Task<bool>)phone.Call("PublishReply")).Result);
            var photo = Path.Combine(Path.GetTempPath(), "reply-" + System.Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0xFF, 0xD9 });
            PhotoChooserTask.NextPhoto = photo;
            phone.Call("AddPhoto");
            // The photo is staged through PhotoChooserTask.NextPhoto; sending must clear
            // HasSelectedPictures.
            Assert.True(conversation.HasSelectedPictures);
            phone.Call("Message", "The spot by the lake.");
            Assert.True(((Task<bool>)phone.Call("PublishReply")).Result);
            Assert.False(conversation.HasSelectedPictures);
            // The photo reply is the last event, with exactly one image, and the text-only reply
            // comes right before it.
            var last = conversation.MessagesAndActions.Last();
            Assert.Equal("The spot by the lake.", last.Message);
            var image = Assert.Single(last.AttachedImages);
            Assert.Equal("Count me in.", conversation.MessagesAndActions[conversation.MessagesAndActions.Count - 2].Message);

            phone.Call("AddPeople", "100005");
            Assert.Contains(conversation.Thread.Subscribers, p => p.Id == "100005");
            // AddPeople adds the subscriber and appends an "added" action naming the signed-in
            // user as the one who added.
            Assert.Equal(string.Format(StringLibrary.MessagingAddedToTheConversation, "Alex Morgan", "Emery Walsh"), conversation.MessagesAndActions.Last().Message);

            // The thread now holds actions as well as a photo: the viewer finds the photo and starts at the one tapped.
            phone.Open("/Views/MessageAttachment.xaml?ThreadId=t_id.560002&InitialImageUri=" + System.Uri.EscapeDataString(image.ImageData.PreviewUrl));
            var viewer = (MessageAttachmentViewModel)phone.ViewModel;
            // Only one photo is in the thread, so the viewer holds one attachment, shows its full
            // Url and starts at position 0. The page is opened with the preview URL, escaped for
            // the query.
            Assert.Equal(image.ImageData.Url, Assert.Single(viewer.Attachments).GetImage().AbsoluteUri);
            Assert.Equal(0, viewer.CurrentPosition);
            Assert.Equal(image.ImageData.Url, viewer.CurrentImageUri);
            // Back returns to the conversation, so the next call reaches its view model again.
            phone.Back();

            phone.Call("Unsubscribe");
            // Leaving the thread turns off both the subscription and replies, and appends a "left"
            // action.
            Assert.False(conversation.Thread.IsSubscribed);
            Assert.False(conversation.ReplyAllowed);
            Assert.Equal(string.Format(StringLibrary.MessagingLeftTheConversation, "Alex Morgan"), conversation.MessagesAndActions.Last().Message);
        }

        [Fact]
        public void NewMessageReachesTwoFriendsAndItsThreadCanBeArchivedAndDeleted()
        {
            var phone = SignedIn();
            var threadId = NewThread(phone, "Ride share to the picnic?");
            // The participant ids are sorted, so the server's order does not matter; the sender
            // 100001 is among them.
            Assert.Equal(new[] { "100001", "100002", "100004" }, Rows("SELECT participants FROM unified_thread WHERE thread_id = '" + threadId + "'")[0]["participants"].Select(p => (string)p["user_id"]).OrderBy(id => id));

            phone.Open("/Views/MessageDetail.xaml?ThreadId=" + threadId);
            var conversation = (ThreadDetailVm)phone.ViewModel;
            Assert.Equal("Ride share to the picnic?", Assert.Single(conversation.MessagesAndActions).Message);
            // Archive sets the flag on the page's thread and on the server; DeleteThread then
            // removes the server row entirely.
            phone.Call("Archive");
            Assert.True(conversation.Thread.IsArchived);
            Assert.True((bool)Rows("SELECT archived FROM unified_thread WHERE thread_id = '" + threadId + "'")[0]["archived"]);
            phone.Call("DeleteThread");
            Assert.Empty(Rows("SELECT thread_id FROM unified_thread WHERE thread_id = '" + threadId + "'"));
        }

        [Fact]
        public void ConversationGroupsASendersMessagesWithinFiveMinutes()
        {
            var phone = SignedIn();
            phone.Open("/Views/MessageDetail.xaml?ThreadId=t_id.560003");
            // Take(4) reads the first four events in the order the page shows them.
            var events = ((ThreadDetailVm)phone.ViewModel).MessagesAndActions.Take(4).ToList();

            // Emery at 0 s, 2 min (grouped), 15 min (not: more than 5 min on); then Alex (not: another sender).
            Assert.Equal(new[] { "m_id.570006", "m_id.570007", "m_id.570008", "m_id.570009" }, events.Select(e => e.MessageId));
            Assert.Equal(new[] { false, true, false, false }, events.Select(e => e.Grouped));
        }

        [Fact]
        public void ThreadListPagesOlderAndNewerThreadsWithoutRepeats()
        {
            var phone = SignedIn();
            // Fifteen new threads fill the first page, which pushes the seeded thread 560003 off
            // it.
            for (int i = 0; i < 15; i++)
            {
                NewThread(phone, "Paging " + i);
            }

            phone.Open("/Views/Jewels.xaml?id=2&isRefresh=true");
            var messages = (MessagePageVm)phone.ViewModel;
            Assert.Equal(15, messages.Threads.Count);
            Assert.DoesNotContain(messages.Threads, t => t.ThreadId == "t_id.560003");

            // GetOlder appends older threads; the ids must not repeat, and the list must stay
            // newest first.
            phone.Call("GetOlder");
            var all = messages.Threads.Select(t => t.ThreadId).ToList();
            Assert.Contains("t_id.560003", all);
            Assert.Equal(all.Distinct(), all);
            Assert.Equal(messages.Threads.OrderByDescending(t => t.EpochTimestamp).Select(t => t.ThreadId), all);

            var newest = NewThread(phone, "Paging newest");
            // GetNewer is called with null on the dispatcher; the thread made after the page
            // loaded must appear at the top exactly once.
            Handset.Dispatcher.Invoke(() => messages.GetNewer(null));
            phone.Settle();
            Assert.Equal(newest, messages.Threads[0].ThreadId);
            Assert.Single(messages.Threads, t => t.ThreadId == newest);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadStatusOfAConversationReachesTheStandInAndTheUnreadCount(bool read)
        {
            var phone = SignedIn();
            phone.Open("/Views/MessageDetail.xaml?ThreadId=t_id.560001");
            var conversation = (ThreadDetailVm)phone.ViewModel;
            // bool.ToString gives "True" or "False" for the call. Marking the thread read leaves
            // an unread count of 0, and marking it unread leaves 1.
            phone.Call("SetReadStatus", read.ToString());
            Assert.Equal(!read, conversation.Thread.ContainsUnread);
            Assert.Equal(read ? 0 : 1, conversation.Thread.UnreadCount);
            Assert.Equal(!read, (bool)Rows("SELECT unread FROM unified_thread WHERE thread_id = 't_id.560001'")[0]["unread"]);

            Poll(phone);
            // After a poll, the header's unread count must equal the inbox unread_count the server
            // reports.
            Assert.Equal((int)Rows("SELECT unread_count FROM unified_message_count WHERE folder = 'inbox'")[0]["unread_count"], ViewModelLocator.CurrentUserViewModel.UnreadMessagesCount);
        }

        [Fact]
        public void DiskCachesKeepTheUnreadMessageCountAndParticipantsFirstNames()
        {
            var phone = SignedIn();
            phone.Open("/Views/MessageDetail.xaml?ThreadId=t_id.560001");
            phone.Call("SetReadStatus", "false");
            Poll(phone);
            var user = ViewModelLocator.CurrentUserViewModel;
            var unread = user.UnreadMessagesCount;
            Assert.True(unread > 0);

            // Only the disk copies are left: the app comes back to them after its memory is gone.
            Cache.Current.Invalidate("AppNotifications_100001");
            // With the memory copy dropped and the count zeroed, LoadJewelsData must restore the
            // earlier count from disk.
            Handset.Dispatcher.Invoke(() => user.UnreadMessagesCount = 0);
            Handset.Dispatcher.Invoke(() => user.LoadJewelsData(false));
            phone.Settle();
            Assert.Equal(unread, user.UnreadMessagesCount);

            // The refreshing open writes the thread list. Dropping its memory copy makes the plain
            // open read it back from disk, where the first names of the first three subscribers
            // must have survived.
            phone.Open("/Views/Jewels.xaml?id=2&isRefresh=true");
            Cache.Current.Invalidate(MessagePageVm.GetCacheKey(MessagingFolder.Inbox, "100001"));
            phone.Open("/Views/Jewels.xaml?id=2");
            var thread = ((MessagePageVm)phone.ViewModel).Threads.First(t => t.ThreadId == "t_id.560002");
            Assert.Equal(new[] { "Alex", "Casey", "Devon" }, thread.Subscribers.Select(p => p.ShortName).Take(3));
        }

        [Fact]
        public void AThreadListLoadThatFailsReportsTheError()
        {
            var phone = SignedIn();
            phone.Open("/Views/Jewels.xaml?id=2&isRefresh=true");
            var messages = (MessagePageVm)phone.ViewModel;
            Assert.False(messages.DataLoadFailed);

            // Points the network stub at an address where the load is expected to fail. The
            // finally block puts the server back, even when the load throws, so later calls reach
            // it again.
            Phone.Stubs.Network.Server = "http://127.0.0.1:9";
            try
            {
                Handset.Dispatcher.Invoke(() => messages.Load(true));
                // A longer settle is used here than elsewhere, so the failing request can finish
                // before the asserts.
                phone.Settle(1000);
            }
            finally
            {
                Phone.Stubs.Network.Server = phone.Server.BaseUrl;
            }

            // After a failed load, the page must report the failure and clear both its loading and
            // refresh flags.
            Assert.True(messages.DataLoadFailed);
            Assert.False(messages.IsLoading);
            Assert.False(messages.Refresh);
        }
    }
}
