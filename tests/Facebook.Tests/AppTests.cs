/*
 * Drives the whole app through one launched handset the way a user would: signing in with wrong,
 * unapproved and correct credentials, signing out, sharing, and being signed out by a revoked
 * token. TestPhone launches the app once for the run, records the first page it showed, and lets
 * each test return the app to a known state by raising deactivate and then activate, which saves
 * and reloads the app's settings. Helpers sign in only when the app is not already on Home, so a
 * session left by an earlier test is reused. Every test shares that single handset and its
 * process-wide services.
 */
using System;
using System.Linq;
using Facebook.Common.UI;
using Facebook.Common.UI.Services;
using Facebook.Common.UI.Views;
using Facebook.Extensions;
using Facebook.Models;
using Facebook.Services;
using Facebook.ViewModels;
using Facebook.Views;
using Microsoft.Phone.Shell;
using Phone.Stubs;
using PhoneHost;
using Xunit;

// The app's services are process-wide singletons: tests that drive them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Facebook.Tests
{
    /// <summary>The phone host's phone: the App launched once for the run, as the phone launches it, on the seeded stand-in.</summary>
    internal static class TestPhone
    {
        /// <summary>
        /// Lazy runs Handset.Start only on the first Launch call, whichever test class makes it; in
        /// its default thread-safe mode, concurrent first calls still start just one handset.
        /// </summary>
        private static readonly Lazy<Handset> Launched = new Lazy<Handset>(() =>
        {
            var phone = Handset.Start();
            // Captured inside the factory, so it holds the page shown before any test navigated;
            // the first AppTests test relies on it being the login page.
            PageAtLaunch = phone.Page;
            return phone;
        });

        public static object PageAtLaunch { get; private set; }

        public static Handset Launch()
        {
            return Launched.Value;
        }

        /// <summary>
        /// The user switches away and back: the app saves and reloads its own settings, so what other tests did
        /// to the data layer directly is gone.
        /// </summary>
        public static Handset Resume()
        {
            var phone = Launch();
            // Points the phone's network layer back at the handset's server, because the
            // data-layer fixture sets Network.Server to null when it is disposed.
            Network.Server = phone.Server.BaseUrl;
            // The lifecycle events are raised on the handset's dispatcher thread, and deactivate
            // comes before activate so settings are saved before they are reloaded.
            Handset.Dispatcher.Invoke(() =>
            {
                PhoneApplicationService.Current.RaiseDeactivated();
                PhoneApplicationService.Current.RaiseActivated(true);
            });
            // Waits for work queued by the activation before the caller looks at the page.
            phone.Settle();
            return phone;
        }

        /// <summary>Loads that chain on worker threads can pause longer than Settle waits: wait for what the user waits for.</summary>
        public static void Until(Handset phone, Func<bool> done)
        {
            // Polls at most 100 times with 100 ms sleeps, about ten seconds, settling the phone
            // after each sleep. On timeout it returns silently, so the caller's next assertion is
            // what reports the failure.
            for (var i = 0; i < 100 && !done(); i++)
            {
                System.Threading.Thread.Sleep(100);
                phone.Settle();
            }
        }

        public static Handset SignedIn()
        {
            var phone = Resume();
            SignIn(phone);
            return phone;
        }

        /// <summary>Reads the API stand-in's rows back through the app's FQL call.</summary>
        public static Newtonsoft.Json.Linq.JArray Rows(string fql)
        {
            // Blocking on .Result means an FQL failure surfaces here as an AggregateException
            // wrapping the data layer's exception.
            return FacebookData.Current.Query<Newtonsoft.Json.Linq.JArray>(fql).Result;
        }

        public static void SignIn(Handset phone)
        {
            // Returns early when an earlier test left the app on Home, so an existing session is
            // not signed into twice.
            if (phone.Page is Home)
            {
                return;
            }
            // Opens the login page explicitly, so that "Login" reaches the login view model
            // whatever page was showing.
            phone.Open(Home.LoginPageUri);
            phone.Call("Login", "alex.morgan@example.com", "trailmix42");
            // Sign-in finishes asynchronously; waiting for Home hands callers a settled, signed-in
            // app, or returns after the polling limit.
            Until(phone, () => phone.Page is Home);
        }
    }

    public class AppTests
    {
        [Fact]
        public void LaunchSignedOutShowsLoginAndSignInShowsHomeWithTheFriendsFeed()
        {
            var phone = TestPhone.Resume();
            Assert.IsType<Login>(TestPhone.PageAtLaunch);
            // An earlier test may have left the user signed in; logging out returns to Login so
            // the credential checks start on the login view model.
            if (phone.Page is Home)
            {
                phone.Menu("Logout");
            }

            phone.Call("Login", "alex.morgan@example.com", "wrong");
            Assert.IsType<Login>(phone.Page);
            Assert.Equal(LoginState.IncorrectCredentials, ((LoginVm)phone.ViewModel).LoginStatus);
            // A different seeded account is expected to stop at MachineApprovalNeeded rather than
            // sign in or report wrong credentials.
            phone.Call("Login", "casey.rivera@example.com", "newphone5");
            Assert.Equal(LoginState.MachineApprovalNeeded, ((LoginVm)phone.ViewModel).LoginStatus);

            phone.Call("Login", "alex.morgan@example.com", "trailmix42");
            // The feed fills after Home appears, so the wait is on the feed having items. The
            // null-conditionals keep the condition false while the view model or its feed does not
            // exist yet.
            TestPhone.Until(phone, () => phone.ViewModel is HomePageVm home && home.Feed?.Feed?.Count > 0);
            Assert.IsType<Home>(phone.Page);
            var feed = ((HomePageVm)phone.ViewModel).Feed.Feed.ToList();
            Assert.Contains(feed, post => post.PostId == "100002_300001" && post.Message.StartsWith("Finally finished the bookshelf"));
            // Comparing the ids with the same list sorted by CreatedTime descending checks
            // newest-first order; posts with equal times keep their order because
            // OrderByDescending is stable.
            Assert.Equal(feed.OrderByDescending(post => post.CreatedTime).Select(post => post.PostId), feed.Select(post => post.PostId));
        }

        [Fact]
        public void SignOutTearsTheSessionDownAndReturnsToLogin()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            Assert.IsType<Home>(phone.Page);
            // The cached feed under user 100001's key must exist before logout; otherwise the
            // later TryGet returning false would prove nothing.
            Assert.True(Cache.Current.TryGet("Feed_HomeNews_100001", out System.Collections.ObjectModel.ObservableCollection<Post> cached, out _));

            phone.Menu("Logout");

            Assert.IsType<Login>(phone.Page);
            Assert.False(AuthenticationService.Instance.HasUserLoggedIn);
            Assert.True(string.IsNullOrEmpty(AppAndUserSettings.AppSettings.CurrentUserId));
            Assert.True(string.IsNullOrEmpty(AppAndUserSettings.UserSettings.DecryptedAccessToken));
            // Logout keeps the LastLoggedInUserId setting present but set to an empty string,
            // rather than deleting it.
            Assert.True(IsoStorageFileExtensions.TryGetApplicationSettingsValue("LastLoggedInUserId", out string lastUser));
            Assert.Equal(string.Empty, lastUser);
            Assert.False(Cache.Current.TryGet("Feed_HomeNews_100001", out cached, out _));
            Assert.Empty(ViewModelLocator.HomePageViewModel.Feed.Feed);
        }

        [Fact]
        public void AShareOpensTheComposerWithItsTextAndTheNextStartOpensHome()
        {
            var phone = TestPhone.SignedIn();
            phone.Share("Sunset from the ferry");
            Assert.Equal("Sunset from the ferry", Assert.IsType<NewPost>(phone.Page).Text);

            // With the session still signed in, opening the start page again must land on Home,
            // not Login.
            phone.Open(Handset.StartPage);
            Assert.IsType<Home>(phone.Page);
        }

        [Fact]
        public void ARevokedTokenSignsTheUserOutToLogin()
        {
            var phone = TestPhone.Resume();
            TestPhone.SignIn(phone);
            // Changing the token on the settings object is followed by StartService with those
            // settings, so the data layer's next request is made with the revoked token.
            AppAndUserSettings.UserSettings.DecryptedAccessToken = "revoked";
            FacebookData.Current.StartService(AppAndUserSettings.UserSettings, AppAndUserSettings.AppSettings, ServiceLocator.HeaderService);

            // The forced reload makes a request that fails; signing out and navigating to Login
            // happen asynchronously, hence the wait.
            phone.Call("Load", "true");
            TestPhone.Until(phone, () => phone.Page is Login);

            Assert.IsType<Login>(phone.Page);
            Assert.False(AuthenticationService.Instance.HasUserLoggedIn);
        }
    }
}
