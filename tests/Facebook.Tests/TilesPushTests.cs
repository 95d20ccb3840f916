/*
 * Drives a signed-in simulated handset through settings pages, pin menus, pushes and tile
 * refreshes, checking what PhoneStore records as tiles, toasts and lock-screen images and what
 * phone.Server records as push subscriptions. The helpers Pin, SaveOption and ServerAlertSettings
 * wrap repeated steps: opening a page and pinning it, choosing and committing a push option, and
 * reading the server's alert settings synchronously. Much of the work happens in the background,
 * so tests note the count of recorded tiles first and inspect only later entries, poll until a
 * result shows, and lock PhoneStore.Tiles while reading it.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Facebook.Common;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Models;
using Facebook.Notification.Services;
using Facebook.Services;
using Facebook.ViewModels;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Phone.Stubs;
using PhoneHost;
using Xunit;

namespace Facebook.Tests
{
    public class TilesPushTests
    {
        /// <summary>
        /// Tiles are found by their exact navigation link, so these strings must match what each
        /// page pins.
        /// </summary>
        private const string GroupTile = "/Views/Groups/GroupDetail.xaml?id=400001&GroupDetail=FromTile&type=shell_group";
        private const string EventTile = "/Views/Home.xaml?type=shell_event&amp;id=410001";
        private const string AlbumTile = "/Views/Album.xaml?type=shell_album&id=510001&UserId=100001";

        /// <summary>The page's PinToStart menu item pins its tile (once).</summary>
        private static void Pin(Handset phone, string page, string link)
        {
            phone.Open(page);
            phone.Menu("PinToStart");
            // Waits until a tile carrying this exact link exists, since pinning finishes after the
            // menu call returns.
            TestPhone.Until(phone, () => TileSupportService.HasTile(link));
        }

        private static AlertSetting ServerAlertSettings()
        {
            // The callback-based Get is made blocking: the callback completes the
            // TaskCompletionSource, and Task.Result waits for it.
            var result = new TaskCompletionSource<AlertSettings>();
            FacebookData.Current.Get<AlertSettings>("user.getAlertSettings", (settings, error) => result.SetResult(settings));
            // Only the RealTimeApi part of the alert settings is returned.
            return result.Task.Result.RealTimeApi;
        }

        /// <summary>
        /// Wall and Message are set before ChooseOption and CommitChanges, so the commit carries
        /// the new toggles.
        /// </summary>
        private static NotificationSettingsVm SaveOption(Handset phone, PushNotificationStates option, bool wall)
        {
            phone.Open("/Views/AppSettings/Notifications.xaml");
            var vm = (NotificationSettingsVm)phone.ViewModel;
            vm.Settings.Wall = wall;
            vm.Settings.Message = true;
            phone.Call("ChooseOption", option.ToString());
            phone.Call("CommitChanges", "true");
            return vm;
        }

        [Fact]
        public void NotificationSettingsLoadChangeAndSaveThenOpenTheChannelAndSubscribe()
        {
            var phone = TestPhone.SignedIn();
            // Clearing the stored alert settings means the page must load them itself, which the
            // next assert checks.
            AppAndUserSettings.UserSettings.AlertSettings = null;
            phone.Open("/Views/AppSettings/Notifications.xaml");
            Assert.NotNull(((NotificationSettingsVm)phone.ViewModel).Settings);
            // Counting the existing subscriptions lets the test look only at those added by this
            // save.
            var subscriptions = phone.Server.PushSubscriptions.Count;

            // Wall is set to the opposite of the server's current value, so the equality below
            // shows the change reached the server.
            SaveOption(phone, PushNotificationStates.PushOptionTileOnly, !ServerAlertSettings().Wall);

            Assert.Equal(AppAndUserSettings.UserSettings.AlertSettings.Wall, ServerAlertSettings().Wall);
            Assert.Equal(PushNotificationStates.TileOnly, AppAndUserSettings.UserSettings.NotificationPushState);
            var channel = HttpNotificationChannel.Find(Constants.App.PushChannelName);
            Assert.True(channel.IsShellTileBound);
            Assert.False(channel.IsShellToastBound);
            var subscription = phone.Server.PushSubscriptions.Skip(subscriptions).Last();
            Assert.Equal("GET", (string)subscription["method"]);
            // Tile only is sent as tileOnly "1"; the all option below sends "0".
            Assert.Equal("1", (string)subscription["args"]["tileOnly"]);
            Assert.Equal(channel.ChannelUri.ToString(), (string)subscription["args"]["uri"]);
            Assert.True(AppAndUserSettings.UserSettings.IsPushEnabled);
        }

        [Fact]
        public void ThePushOptionBindsToastsOrClosesTheChannelAndTurnsEveryAlertOff()
        {
            var phone = TestPhone.SignedIn();
            SaveOption(phone, PushNotificationStates.PushOptionAll, true);
            var channel = HttpNotificationChannel.Find(Constants.App.PushChannelName);
            Assert.True(channel.IsShellToastBound);
            Assert.Equal("0", (string)phone.Server.PushSubscriptions.Last()["args"]["tileOnly"]);

            // The none option closes the push channel, so Find then returns null, and the server
            // gets a DELETE subscription.
            var vm = SaveOption(phone, PushNotificationStates.PushOptionNone, true);

            Assert.Null(HttpNotificationChannel.Find(Constants.App.PushChannelName));
            Assert.Equal("DELETE", (string)phone.Server.PushSubscriptions.Last()["method"]);
            Assert.False(AppAndUserSettings.UserSettings.IsPushEnabled);
            Assert.False(vm.AreNotificationsEnabled);
            var server = ServerAlertSettings();
            // Even though Wall was passed as true, every alert flag on the server ends up off.
            Assert.False(server.Wall || server.Message || server.Friend);
        }

        [Fact]
        public void LockScreenSaveRegistersTheAgentAndSetsAGeneratedImage()
        {
            var phone = TestPhone.SignedIn();
            phone.Open("/Views/AppSettings/LockScreen.xaml");
            phone.Call("SetLockScreenCommand.Execute", "tap");
            phone.Call("SelectedAlbumType", "Individual albums");
            phone.Call("AllAlbumsSelected", "true");

            ((Task)phone.Call("Save")).Wait();
            phone.Settle();

            // The agent is registered as a periodic task under this name.
            Assert.IsType<PeriodicTask>(ScheduledActionService.Find("IncomingAndKeepAliveAgentAndLockScreen"));
            var image = PhoneStore.LockScreen.Last();
            Assert.StartsWith("ms-appdata:///local/LockScreenImages/", image);
            // Removing the ms-appdata local prefix leaves a path relative to the app's local
            // store.
            using (var stream = image.Replace("ms-appdata:///local/", string.Empty).ReadStream())
            {
                // FF D8 is the JPEG start-of-image marker, so the file holds a JPEG.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { (byte)stream.ReadByte(), (byte)stream.ReadByte() });
            }

            // Generating again must set a different image, so each run gives a new file.
            new Facebook.Common.Helpers.LockScreenImageGenerator().UpdateLockScreenImage();
            Assert.NotEqual(image, PhoneStore.LockScreen.Last());
        }

        [Fact]
        public void TilesShowTheStatusTheUnseenCountsAndTheAlbumPhotos()
        {
            var phone = TestPhone.SignedIn();
            Pin(phone, "/Views/Groups/GroupDetail.xaml?id=400001", GroupTile);
            Pin(phone, "/Views/EventDetail.xaml?id=410001", EventTile);
            Pin(phone, "/Views/Album.xaml?AlbumId=510001&UserId=100001", AlbumTile);
            var status = ViewModelLocator.CurrentUserViewModel.CurrentUser.Status.Message;
            // The user view model puts the status on the primary tile a few seconds after it loads.
            System.Func<bool> shown = () => { lock (PhoneStore.Tiles) return PhoneStore.Tiles.Any(t => t.StartsWith("/ | FlipTileData") && t.Contains("BackContent=" + status + ";")); };
            // Polls up to 40 times at 250 ms, giving the tile update about 10 seconds.
            for (int i = 0; i < 40 && !shown(); i++)
            {
                System.Threading.Thread.Sleep(250);
            }
            Assert.True(shown());

            int recorded;
            lock (PhoneStore.Tiles) recorded = PhoneStore.Tiles.Count;
            NotificationService.UpdateTileCounts().Wait();
            Task albums = null;
            // UpdateAlbumTiles is started on the handset's dispatcher; Settle runs the queued work
            // before the task is awaited.
            Handset.Dispatcher.Invoke(() => albums = new AlbumTileServices().UpdateAlbumTiles());
            phone.Settle();
            albums.Wait();

            // Some new tile entry must be a flip tile update that starts with its count.
            lock (PhoneStore.Tiles) Assert.Contains(PhoneStore.Tiles.Skip(recorded), t => t.StartsWith("/ | FlipTileData: Count="));
            Assert.NotNull(((FlipTileData)TileSupportService.TileWithLink(GroupTile).Data).Count);
            var cycle = (CycleTileData)TileSupportService.TileWithLink(AlbumTile).Data;
            Assert.NotEmpty(cycle.CycleImages);
            // Each cycle image URI, with its leading slash removed, must name a file that exists
            // in local storage.
            Assert.All(cycle.CycleImages, uri => Assert.True(uri.AbsolutePath.TrimStart('/').FileExists()));
        }

        [Fact]
        public void TheUsersCoverPhotoIsOnThePrimaryTilesWideFace()
        {
            var phone = TestPhone.SignedIn();
            int recorded;
            lock (PhoneStore.Tiles) recorded = PhoneStore.Tiles.Count;

            // The profile loaded from the web puts the cover photo on the primary tile a few seconds later.
            ViewModelLocator.CurrentUserViewModel.AwaitLoad().Wait();
            // Only entries recorded after the load started count, so an older cover update cannot
            // pass the check.
            System.Func<bool> shown = () => { lock (PhoneStore.Tiles) return PhoneStore.Tiles.Skip(recorded).Any(t => t.StartsWith("/ | FlipTileData") && t.Contains("WideBackgroundImage=isostore:/Shared/ShellContent/100001_CoverPhoto.jpg")); };
            TestPhone.Until(phone, shown);
            Assert.True(shown());
            Assert.True("Shared/ShellContent/100001_CoverPhoto.jpg".FileExists());
        }

        [Fact]
        public void SignedOutTheStatusRefreshLeavesThePrimaryTileAlone()
        {
            var phone = TestPhone.SignedIn();
            phone.Open("/Views/Home.xaml");
            // Logging out through the home page's menu signs the user out before the refresh.
            phone.Menu("Logout");
            int recorded;
            lock (PhoneStore.Tiles) recorded = PhoneStore.Tiles.Count;

            // A status refresh for the signed-out user must not reach any tile.
            TileService.RefreshTileData("Counting down to the picnic.", "100001");

            lock (PhoneStore.Tiles) Assert.DoesNotContain(PhoneStore.Tiles.Skip(recorded), t => t.Contains("Counting down to the picnic."));
        }

        /// <summary>
        /// Each row gives the count key, the page to pin (null for the primary tile, which exists
        /// without pinning), the tile's link and its expected type; "GeneralCount" goes to the
        /// primary tile at "/".
        /// </summary>
        [Theory]
        [InlineData("GeneralCount", null, "/", TileTypes.Primary)]
        [InlineData("400001", "/Views/Groups/GroupDetail.xaml?id=400001", GroupTile, TileTypes.Group)]
        [InlineData("410001", "/Views/EventDetail.xaml?id=410001", EventTile, TileTypes.Event)]
        [InlineData("510001", "/Views/Album.xaml?AlbumId=510001&UserId=100001", AlbumTile, TileTypes.Album)]
        public void ACountGoesToTheTileItsKeyNames(string key, string page, string link, TileTypes type)
        {
            var phone = TestPhone.SignedIn();
            if (page != null)
            {
                Pin(phone, page, link);
            }
            var tile = TileSupportService.TileWithLink(link);

            TileSupportService.UpdateTileCountById(new System.Collections.Generic.KeyValuePair<string, int>(key, 7));

            Assert.Equal(type, TileSupportService.TypeOfTile(tile));
            // Count is read by reflection because the Data type differs by tile kind, such as
            // FlipTileData or CycleTileData.
            Assert.Equal(7, (int?)tile.Data.GetType().GetProperty("Count").GetValue(tile.Data));
        }

        /// <summary>
        /// Each row gives the page to pin, the tile's link, text the tile data must contain, a view
        /// model member to read and the name it should return; the album row checks a title rather
        /// than a photo file.
        /// </summary>
        [Theory]
        [InlineData("/Views/Groups/GroupDetail.xaml?id=400001", GroupTile, "400001_Photo.jpg", "GroupInfo.Name", "Cascade Trail Runners")]
        [InlineData("/Views/Pages/PageDetail.xaml?id=200002", "/Views/Pages/PageDetail.xaml?type=shell_page&amp;id=200002&PageDetail=FromTile", "200002_Photo.jpg", "Page.Name", "Northwind Books")]
        [InlineData("/Views/EventDetail.xaml?id=410003", "/Views/Home.xaml?type=shell_event&amp;id=410003", "410003_Photo.jpg", "Event.Name", "Book Club Night")]
        [InlineData("/Views/Album.xaml?AlbumId=510004&UserId=100002", "/Views/Album.xaml?type=shell_album&id=510004&UserId=100002", "Title=Bookshelf build", "Album.Name", "Bookshelf build")]
        public void APagesPinToStartPinsItsTileAndATapOnTheTileOpensThePage(string page, string link, string tileShows, string member, string name)
        {
            var phone = TestPhone.SignedIn();
            // A tile left by an earlier test is deleted so Pin has to pin it again.
            TileSupportService.TileWithLink(link)?.Delete();
            Pin(phone, page, link);
            // The page type is kept so the tap below can be shown to reopen the same kind of page.
            var type = phone.Page.GetType();
            Assert.Contains(tileShows, TileSupportService.TileWithLink(link).Data.ToString());

            phone.Open("/Views/Home.xaml");
            // Going home and then opening the tile's link acts as a tap on the tile.
            phone.Open(link);

            Assert.IsType(type, phone.Page);
            Assert.Equal(name, phone.Call(member));
        }

        [Fact]
        public void PushesShowAndClearToastsAndRefreshTheHeader()
        {
            var phone = TestPhone.SignedIn();
            SaveOption(phone, PushNotificationStates.PushOptionAll, true);

            phone.Push("<wp:Notification xmlns:wp=\"WPNotification\"><Name>Blair tagged you</Name><Number>/Views/Jewels.xaml?id=3</Number></wp:Notification>");
            // A toast is recorded as title, text and target page joined by " | ".
            Assert.Equal("Facebook | Blair tagged you | /Views/Jewels.xaml?id=3", PhoneStore.Toasts.Last());
            Facebook.Utils.ToastHelper.ShowToast(string.Empty, "Uploading video");
            Assert.Contains("Uploading video", PhoneStore.Toasts.Last());

            var answered = phone.Server.Answered;
            // The delivery result starts with "delivered", and the server's count of answered
            // requests must grow.
            Assert.StartsWith("delivered", phone.DeliverToChannel(true));
            Assert.True(phone.Server.Answered > answered);

            // The messages jewel marks the messages seen, which clears the toasts.
            phone.Open("/Views/Jewels.xaml?id=2&isRefresh=true");
            // Private fields are read by reflection to reach the in-app HTTP listener and its
            // address prefix.
            var server = typeof(AuthenticationService).GetField("inApplicationHttpServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AuthenticationService.Instance);
            var listener = (System.Net.HttpListener)typeof(HttpServer).GetField("listener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            var messages = (MessagePageVm)phone.ViewModel;
            // Clearing the threads first means the NotEmpty check below shows they were reloaded
            // by the request.
            messages.Threads.Clear();
            using (var client = new HttpClient())
            {
                // A GET to the listener's first prefix plus "msg560001" triggers the reload.
                client.GetAsync(listener.Prefixes.First() + "msg560001").Wait();
            }
            phone.Settle();
            Assert.NotEmpty(messages.Threads);
            // Marking messages seen empties every recorded toast.
            Assert.Empty(PhoneStore.Toasts);
        }
    }
}
