/*
 * Checks the URI mapper the app installs on its root frame. URIs from Handset.LaunchUri, and the
 * start page after contract activations, must map to exact route strings. The Mapper property
 * calls TestPhone.Launch on every read and returns the frame's current mapper.
 */
using System;
using Facebook.Common.UI;
using PhoneHost;
using Windows.ApplicationModel.Activation;
using Xunit;

namespace Facebook.Tests
{
    /// <summary>The launch and deep-link URIs the phone hands to the App's frame, through the App's URI mapper.</summary>
    public class MapperTests
    {
        private static FacebookUriMapper Mapper
        {
            get
            {
                TestPhone.Launch();
                return (FacebookUriMapper)App.RootFrame.UriMapper;
            }
        }

        /// <summary>
        /// The rows fall into patterns. Deep links keep their id and add FromExternal and a
        /// turnstile transition. Toasts map to detail or jewel pages with clearBackStack. An
        /// unknown toast field falls back to the plain home page.
        /// </summary>
        [Theory]
        // fb: links as DeepLinkMapper builds them, handed on by the phone as a protocol launch
        [InlineData("fb:profile?id=100003", "/Views/Profile/Profile.xaml?id=100003&FromExternal=true&ToTransition=TurnstileTo")]
        [InlineData("fb:groups?id=400001", "/Views/Groups/GroupDetail.xaml?id=400001&FromExternal=true&ToTransition=TurnstileTo")]
        [InlineData("fb:events", "/Views/Events.xaml?ToTransition=TurnstileTo")]
        [InlineData("fb:pages?id=200001", "/Views/Pages/PageDetail.xaml?id=200001&FromExternal=true&ToTransition=TurnstileTo")]
        [InlineData("fb:specificpost?id=100002_300001", "/Views/PostComments.xaml?PostId=100002_300001&FromExternal=true&ToTransition=TurnstileTo")]
        [InlineData("fb:commentslikes?id=100002_300001&userid=100002&feedtype=HomeNews&showcomments=True&GraphPhotoId=",
            "/Views/LikesCommentsOverlay.xaml?PostId=100002_300001&Source=100002&FeedType=HomeNews&ShowComments=True&GraphPhotoId=&ToTransition=TurnstileTo")]
        [InlineData("/Views/Home.xaml?WallpaperSettings=1", "/Views/AppSettings/LockScreen.xaml?ToTransition=TurnstileTo")]
        // toasts the app shows, and the ones the server sends
        [InlineData("/Views/Home.xaml?NavigatedFrom=Toast&field=EventInvitation&param=410001", "/Views/EventDetail.xaml?id=410001&clearBackStack")]
        [InlineData("/Views/Home.xaml?NavigatedFrom=Toast&field=FriendRequests", "/Views/Jewels.xaml?id=1&clearBackStack")]
        [InlineData("/Views/Home.xaml?NavigatedFrom=Toast&field=NoSuchToast&param=1", "/Views/Home.xaml")]
        [InlineData("/Views/Home.xaml?type=NewMessage&unified_tid=t_id.560001", "/Views/MessageDetail.xaml?ThreadId=t_id.560001&clearBackStack")]
        [InlineData("/Views/Home.xaml?type=GroupPost", "/Views/Jewels.xaml?id=3&isRefresh=true&clearBackStack")]
        // tiles, the login page and plain pages pass as they are; the people hub's extension opens the home page first
        [InlineData("/Views/Groups/GroupDetail.xaml?id=400001&GroupDetail=FromTile&type=shell_group", "/Views/Groups/GroupDetail.xaml?id=400001&GroupDetail=FromTile&type=shell_group")]
        [InlineData("/Facebook.Common.UI;component/Views/Login.xaml?clearBackStack", "/Facebook.Common.UI;component/Views/Login.xaml?clearBackStack")]
        [InlineData("/peopleextension?action=manage", "/Views/Home.xaml")]
        public void LaunchUrisOpenTheirMappedRoutes(string launchUri, string route)
        {
            // OriginalString must equal the route text exactly, so parameter order, casing and
            // empty values such as GraphPhotoId= all matter.
            Assert.Equal(route, Mapper.MapUri(Handset.LaunchUri(launchUri)).OriginalString);
        }

        [Fact]
        public void ContractActivationsRouteTheStartPageToTheirTargets()
        {
            var mapper = Mapper;
            var home = new Uri("/Views/Home.xaml", UriKind.Relative);

            // An appointment activation with an "event:" id redirects the next mapping of Home to
            // the event page. Mapping Home a second time gives Home again, so the redirect applies
            // once only.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseContractActivated(new AppointmentsProviderShowAppointmentDetailsActivatedEventArgs("event:410001", "1"));
            Assert.Equal("/Views/EventDetail.xaml?id=410001&FromExternal=true", mapper.MapUri(home).OriginalString);
            Assert.Equal("/Views/Home.xaml", mapper.MapUri(home).OriginalString);

            // A "user:" id routes to the profile page, and this route carries no FromExternal
            // flag.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseContractActivated(new AppointmentsProviderShowAppointmentDetailsActivatedEventArgs("user:100003", "2"));
            Assert.Equal("/Views/Profile/Profile.xaml?id=100003", mapper.MapUri(home).OriginalString);

            // A share activation with an empty data package opens the composer on the user's own
            // feed in share mode. The user id in the middle is not fixed here, so only the prefix
            // and suffix are checked.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseContractActivated(new ShareTargetActivatedEventArgs(new Windows.ApplicationModel.DataTransfer.ShareTarget.ShareOperation(new Windows.ApplicationModel.DataTransfer.DataPackage().GetView())));
            Assert.StartsWith("/Views/NewPost.xaml?FeedType=Me&FeedUserId=", mapper.MapUri(home).OriginalString);
            // Mapping again still gives the share route, unlike the appointment redirect, so the
            // share arguments stay set.
            Assert.EndsWith("&Mode=share", mapper.MapUri(home).OriginalString);
            // Clearing the share arguments keeps later mappings of Home from being routed to the
            // share composer.
            mapper.ShareTargetActivatedEventArgs = null;
        }
    }
}
