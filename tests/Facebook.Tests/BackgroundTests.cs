/*
 * Exercises the phone's contact and calendar integration end to end: the People Hub settings page,
 * the app-trigger sync task and the scheduled agent. Each test opens the settings page through
 * OpenPeopleHub, which resumes the shared handset and signs in. It then toggles integration and
 * syncs either in the foreground through the page's SyncNow or in the background through
 * BackgroundTaskHelper and the handset's task runner. Results are read straight from the phone's
 * contact store, app calendars, tiles, toasts and saved social feeds with blocking helpers. Waits
 * poll with Until because sync work runs on other threads. Store contents carry over between
 * tests, so tests that need an empty contact store switch integration off first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BackgroundTasks;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Services;
using Facebook.ViewModels;
using Facebook.Views;
using Phone.Stubs;
using PhoneHost;
using Windows.ApplicationModel.Appointments;
using Windows.ApplicationModel.Background;
using Windows.Phone.PersonalInformation;
using Windows.Phone.SocialInformation;
using Windows.Storage;
using Xunit;

namespace Facebook.Tests
{
    /// <summary>People Hub settings, the scheduled agent and the app-trigger sync task, run as the phone runs them.</summary>
    public class BackgroundTests
    {
        private const string PeopleHubPage = "/Views/AppSettings/PeopleHub.xaml";

        [Fact]
        public void PeopleHubSyncPutsFriendsInContactsAndBirthdaysAndEventsInCalendars()
        {
            var phone = OpenPeopleHub();
            phone.Call("ToggleIntegration", "true");
            phone.Call("SyncNow");

            var viewModel = (PeopleHubSettingsVm)phone.ViewModel;
            // Waiting on both the completion text and Syncing being false keeps a status left over
            // from an earlier sync from ending the wait while this one is still running.
            Until(() => viewModel.StatusUpdate == StringLibrary.SyncComplete && !viewModel.Syncing);
            Assert.True(AppAndUserSettings.UserSettings.FirstIntegrateSyncCompleted);
            Assert.Contains(Contacts(), c => c.RemoteId == "100002" && c.DisplayName == "Blair Chen");
            // Birthday appointments are keyed by a roaming id of "user:" plus the friend's id, and
            // event appointments by "event:" plus the event id.
            Assert.Contains(Appointments("Birthdays"), a => a.RoamingId == "user:100002");
            // The event may be saved in either the Invited or the Attending calendar, so both are
            // searched.
            Assert.Contains(Appointments("Invited").Concat(Appointments("Attending")), a => a.RoamingId == "event:410001");

            // The organizer's address is the venue's street, city and state.
            var picnic = Appointments("Invited").Concat(Appointments("Attending")).First(a => a.RoamingId == "event:410001");
            Assert.Equal("2101 N Northlake Way Seattle, WA", picnic.Organizer.Address);
        }

        [Fact]
        public void TurningIntegrationOnRunsTheSyncTaskUnderItsEntryPoint()
        {
            var phone = OpenPeopleHub();
            // Switching integration off must empty the contact store, which also gives the checks
            // below a fresh start.
            phone.Call("ToggleIntegration", "false");
            Assert.Empty(Contacts());

            phone.Call("ToggleIntegration", "true");
            // RunBackgroundTask's report must name the app-trigger registration and
            // SyncBackgroundTask as the class it ran, proving the toggle led to the task being run
            // under that entry point.
            Assert.Contains("AppTriggerBackgroundTask: ran BackgroundTasks.SyncBackgroundTask", phone.RunBackgroundTask());

            Assert.Contains(Contacts(), c => c.RemoteId == "100003" && c.DisplayName == "Casey Rivera");
            // The signed-in user is synced as a contact too. Their picture file is named after the
            // stored contact's local Id, not the remote id.
            Assert.Contains(Contacts(), c => c.RemoteId == "100001" && c.DisplayName == "Alex Morgan" && System.IO.File.Exists(PhoneData.PathOf("contact-pictures/" + c.Id + ".jpg")));
            Assert.Contains(Appointments("Birthdays"), a => a.RoamingId == "user:100003");
            Assert.Contains(Appointments("Invited").Concat(Appointments("Attending")), a => a.RoamingId == "event:410001");
            Assert.NotEqual(string.Empty, ((PeopleHubSettingsVm)phone.ViewModel).LastSyncDateTime);
        }

        /// <summary>A second sync adds the friend missing from the phone, updates a stale contact and a changed birthday and removes what no longer matches.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ASecondSyncAddsUpdatesAndRemoves(bool foreground)
        {
            var phone = OpenPeopleHub();
            phone.Call("ToggleIntegration", "true");
            Sync(phone, foreground);

            // Between the two syncs the stores are changed by hand: one friend's contact is
            // deleted, another is made stale, an unknown contact and two unknown appointments are
            // added, and a birthday is moved.
            var store = ContactStore.CreateOrOpenAsync().AsTask().Result;
            store.DeleteContactAsync(store.FindContactByRemoteIdAsync("100003").AsTask().Result.Id).AsTask().Wait();
            var stale = store.FindContactByRemoteIdAsync("100002").AsTask().Result;
            stale.GivenName = "Old";
            // Both the given name and the picture date are made stale; the assertions below only
            // check that the name is restored.
            stale.DisplayPictureDate = DateTimeOffset.MinValue;
            stale.SaveAsync().AsTask().Wait();
            // Remote id 100099 belongs to no friend, so the second sync must remove this contact
            // and the birthday saved for it.
            var gone = new StoredContact(store) { RemoteId = "100099", GivenName = "Gone" };
            gone.SaveAsync().AsTask().Wait();
            Calendar("Birthdays").SaveAppointmentAsync(new Appointment { RoamingId = "user:100099", StartTime = DateTimeOffset.Now.AddDays(3), AllDay = true }).AsTask().Wait();
            // An Invited appointment for an event id the server does not list must also be
            // removed.
            Calendar("Invited").SaveAppointmentAsync(new Appointment { RoamingId = "event:499999", StartTime = DateTimeOffset.Now.AddDays(3) }).AsTask().Wait();
            var birthday = Appointments("Birthdays").First(a => a.RoamingId == "user:100002");
            // Only the month and day are compared, so the year and time of day do not matter.
            // Moving the birthday back three months makes it differ, for example month 6 becoming
            // month 3, and the sync must put it back.
            var day = birthday.StartTime.ToString("MM-dd");
            birthday.StartTime = birthday.StartTime.AddMonths(-3);
            Calendar("Birthdays").SaveAppointmentAsync(birthday).AsTask().Wait();

            Sync(phone, foreground);

            var contacts = Contacts();
            Assert.Contains(contacts, c => c.RemoteId == "100003");
            Assert.Contains(contacts, c => c.RemoteId == "100002" && c.GivenName == "Blair");
            Assert.DoesNotContain(contacts, c => c.RemoteId == "100099");
            Assert.DoesNotContain(Appointments("Birthdays"), a => a.RoamingId == "user:100099");
            Assert.DoesNotContain(Appointments("Invited"), a => a.RoamingId == "event:499999");
            // Single also proves the sync changed the existing birthday instead of adding a second
            // one.
            Assert.Equal(day, Assert.Single(Appointments("Birthdays"), a => a.RoamingId == "user:100002").StartTime.ToString("MM-dd"));
        }

        /// <summary>A first sync cut short after saving some friends: the agent adds the rest and keeps those it saved.</summary>
        [Fact]
        public void TheAgentFinishesAnInterruptedFirstSyncKeepingTheContactsItSaved()
        {
            var phone = OpenPeopleHub();
            // Switching off and on again starts from an empty contact store, so the one contact
            // saved below is the only friend already on the phone.
            phone.Call("ToggleIntegration", "false");
            phone.Call("ToggleIntegration", "true");
            var store = ContactStore.CreateOrOpenAsync().AsTask().Result;
            new StoredContact(store) { RemoteId = "100002", GivenName = "Blair", FamilyName = "Chen" }.SaveAsync().AsTask().Wait();
            var settings = AppAndUserSettings.UserSettings;
            // The settings are made to look like a first sync that stopped after saving friend
            // 100002: not completed, not syncing, with that id in SavedContacts. Save persists
            // them because the agent reads the stored settings, not these objects.
            settings.FirstIntegrateSyncCompleted = false;
            settings.ContactsSyncing = false;
            settings.SavedContacts = new List<string> { "100002" };
            AppAndUserSettings.Save();

            // RunAgent returns a report that ends in ": completed" when the scheduled agent
            // finishes.
            Assert.EndsWith(": completed", phone.RunAgent());

            Assert.True(AppAndUserSettings.UserSettings.FirstIntegrateSyncCompleted);
            Assert.Contains(Contacts(), c => c.RemoteId == "100002");
            Assert.Contains(Contacts(), c => c.RemoteId == "100004" && c.DisplayName == "Devon Patel");
        }

        [Fact]
        public void ScheduledAgentUpdatesTileCountsAnswersHubOperationsAndShowsAVoipPush()
        {
            var phone = OpenPeopleHub();
            phone.Call("ToggleIntegration", "true");
            // The tile count is taken first, so only tiles written by this agent run are checked.
            int tiles = PhoneStore.Tiles.Count;

            Assert.EndsWith(": completed", phone.RunAgent());
            // At least one new tile entry for the root page must carry a Count value.
            Assert.Contains(PhoneStore.Tiles.Skip(tiles), t => t.StartsWith("/ |") && t.Contains("Count="));

            // Each queued hub operation exposes a Completion task whose bool result says whether
            // the agent served it.
            var operations = new[]
            {
                phone.QueueSocialOperation("DownloadFeed", "100002"),
                phone.QueueSocialOperation("DownloadDashboard", "100002"),
                phone.QueueSocialOperation("DownloadHomeFeed"),
                phone.QueueSocialOperation("DownloadAlbumItems"),
            };
            phone.RunAgent(Handset.ExtensibilityTaskName);

            // IsCompleted is checked before Result, so an operation the agent never answered fails
            // the assertion instead of blocking the test.
            Assert.All(operations, o => Assert.True(o.Completion.IsCompleted && o.Completion.Result));
            Assert.Contains(SocialManager.SavedFeeds, f => f.FeedType == FeedType.Contact && f.OwnerRemoteId == "100002" && f.Items.Any(i => i.RemoteId == "100002_300001"));
            Assert.Contains(SocialManager.SavedFeeds, f => f.FeedType == FeedType.Home && f.Items.Any(i => i.Author.DisplayName == "Blair Chen"));
            // Only thumbnails that carry a Resolution are checked; each URL must ask for exactly
            // that size, so a 200 by 100 thumbnail needs "mapSize=200,100&" in its URL.
            var maps = SocialManager.SavedFeeds.SelectMany(f => f.Items).SelectMany(i => i.Thumbnails).Where(t => t.Resolution != null).ToList();
            Assert.NotEmpty(maps);
            Assert.All(maps, t => Assert.Contains("mapSize=" + t.Resolution.Width + "," + t.Resolution.Height + "&", t.ImageUrl));
            // The friend's dashboard must default to one of that friend's own posts, whose ids
            // begin with the friend id.
            Assert.Contains(SocialManager.SavedDashboards, d => d.OwnerRemoteId == "100002" && d.DefaultTarget.StartsWith("fb:specificpost?id=100002_"));

            // The push is raw notification XML; the toast must show the Name text and end with the
            // page URI given as Number.
            phone.Push("<wp:Notification xmlns:wp=\"WPNotification\"><Name>Blair Chen commented on your post</Name><Number>/Views/Home.xaml</Number></wp:Notification>");
            Assert.Contains(PhoneStore.Toasts, t => t.Contains("Blair Chen commented on your post") && t.EndsWith("/Views/Home.xaml"));
        }

        /// <summary>The agent signs in from the stored settings: signed out, it answers the hub with nothing and shows no push.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheAgentWorksOnlyForASignedInUser(bool signedIn)
        {
            var phone = OpenPeopleHub();
            phone.Call("ToggleIntegration", "true");
            if (!signedIn)
            {
                // Logout is a Home menu item, so the signed-out case navigates there before
                // logging out.
                phone.Open("/Views/Home.xaml");
                phone.Menu("Logout");
            }
            // The toast count is taken first, so only toasts raised by this push are checked.
            int toasts = PhoneStore.Toasts.Count;

            var operation = phone.QueueSocialOperation("DownloadFeed", "100003");
            phone.RunAgent(Handset.ExtensibilityTaskName);
            phone.Push("Casey Rivera poked you.");

            Assert.Equal(signedIn, HeadlessAuthenticationService.Instance.HasUserLoggedIn);
            // The operation completes with true in both cases; signed out, the agent just saves no
            // feed items for it.
            Assert.True(operation.Completion.Result);
            Assert.Equal(signedIn, SocialManager.SavedFeeds.Any(f => f.OwnerRemoteId == "100003" && f.Items.Count > 0));
            Assert.Equal(signedIn, PhoneStore.Toasts.Skip(toasts).Any(t => t.Contains("Casey Rivera poked you.")));
        }

        /// <summary>The People Hub asks for a synced friend's rich connect data: the agent puts the photos they are tagged in on their connect tile.</summary>
        [Fact]
        public void RichConnectDataPutsTheFriendsPhotosOnTheirConnectTile()
        {
            var phone = OpenPeopleHub();
            phone.Call("ToggleIntegration", "true");
            Sync(phone, false);

            // An id the hub holds no binding for comes first: it fails the operation but does not stop the friend after it.
            var operation = phone.QueueSocialOperation("DownloadRichConnectData", "100099", "100003");
            phone.RunAgent(Handset.ExtensibilityTaskName);

            // The binding is read back from the contact binding manager by the friend's remote id
            // after the agent has run.
            var binding = ContactBindings.GetAppContactBindingManagerAsync().AsTask().Result.GetContactBindingByRemoteIdAsync("100003").AsTask().Result;
            Assert.NotNull(binding.TileData);
            Assert.Equal("Casey Rivera", binding.TileData.Title);
            Assert.Contains(binding.TileData.Images, i => i.ImageUrl.Contains("/520002/"));
            // The operation as a whole reports false because of the unknown first id, even though
            // the friend after it got tile data.
            Assert.False(operation.Completion.Result);
        }

        [Fact]
        public void CancellingTheSyncTaskCompletesItWithTheReason()
        {
            var phone = OpenPeopleHub();
            phone.Call("ToggleIntegration", "true");
            // The request list is cleared under a lock on the list itself, so the registration
            // fetched below is run only by this test.
            lock (PhoneStore.BackgroundTaskRequests)
            {
                PhoneStore.BackgroundTaskRequests.Clear();
            }
            // Single requires exactly one registration with this name.
            var registration = BackgroundTaskRegistration.AllTasks.Values.OfType<BackgroundTaskRegistration>().Single(r => r.Name == "AppTriggerBackgroundTask");

            var instance = new BackgroundTaskInstance(registration);
            System.Threading.Tasks.Task run = null;
            // The task is started on the dispatcher and cancelled right away from the test thread,
            // so the cancellation arrives while the task is running.
            Handset.Dispatcher.Invoke(() => run = instance.Run(new SyncBackgroundTask()));
            instance.Cancel(BackgroundTaskCancellationReason.Abort);

            // The ten-second bound fails the test instead of hanging when the task does not finish
            // after cancellation.
            Assert.True(run.Wait(TimeSpan.FromSeconds(10)));
            // On cancellation the task stores the reason's name and sets IsBackgroundTaskRunning
            // to false in local settings, and the helper's flag must agree.
            Assert.Equal("Abort", ApplicationData.Current.LocalSettings.Values["CancellationReason"]);
            Assert.Equal(false, ApplicationData.Current.LocalSettings.Values["IsBackgroundTaskRunning"]);
            Assert.False(BackgroundTaskHelper.IsBackgroundTaskRunning);
            phone.Settle();
        }

        private static Handset OpenPeopleHub()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            Until(() => phone.Page is Home);
            phone.Open(PeopleHubPage);
            return phone;
        }

        /// <summary>
        /// The foreground path runs the page's SyncNow and polls Syncing. The background path asks
        /// BackgroundTaskHelper to request the task on the dispatcher, settles, then runs it and
        /// checks the runner's report.
        /// </summary>
        private static void Sync(Handset phone, bool foreground)
        {
            if (foreground)
            {
                phone.Call("SyncNow");
                Until(() => !((PeopleHubSettingsVm)phone.ViewModel).Syncing);
            }
            else
            {
                Handset.Dispatcher.Invoke(() => BackgroundTaskHelper.StartBackgroundTask());
                phone.Settle();
                Assert.Contains("ran BackgroundTasks.SyncBackgroundTask", phone.RunBackgroundTask());
            }
        }

        /// <summary>
        /// Unlike TestPhone.Until, it sleeps 200 ms per try without settling the phone, so it waits
        /// about twenty seconds at most and returns silently on timeout.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(200);
            }
        }

        private static IReadOnlyList<StoredContact> Contacts()
        {
            // Each WinRT async step is blocked on through AsTask().Result, and the store is
            // reopened on every call, so the list reflects the store's current contents.
            return ContactStore.CreateOrOpenAsync().AsTask().Result.CreateContactQuery().GetContactsAsync().AsTask().Result;
        }

        private static AppointmentCalendar Calendar(string name)
        {
            var store = AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AppCalendarsReadWrite).AsTask().Result;
            // First throws when no app calendar has that display name.
            return store.FindAppointmentCalendarsAsync().AsTask().Result.First(c => c.DisplayName == name);
        }

        private static IReadOnlyList<Appointment> Appointments(string calendar)
        {
            // Unexpanded appointments list a recurring appointment once, so a yearly birthday
            // appears as one entry.
            return Calendar(calendar).FindUnexpandedAppointmentsAsync().AsTask().Result;
        }
    }
}
