/*
 * Holds the app's shared fixed values in one static class with nested groups, so other code builds
 * storage keys, cache keys, page routes and service URLs from them with string.Format rather than
 * spelling them out. Almost every member is a compile-time const or a static readonly TimeSpan.
 * The only run-time work is reading the app version from the package manifest; App caches it, and
 * the version label and the Logging feedback subjects reuse it. The upload extension properties
 * build new lists on every read.
 */
using System;
using System.Xml;
using Facebook.Localization;

namespace Facebook.Common
{
    /// <summary>
    /// Any value with a {n} placeholder needs at least n+1 arguments when formatted, or
    /// string.Format throws FormatException. Query values are inserted as given and are not
    /// escaped, so a value holding &amp; or = splits into extra parameters unless the caller
    /// escapes it first.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Formatted per user, for example with 42 this becomes "LockScreenSettings_42", so each
        /// account keeps its own lock screen settings under a separate key.
        /// </summary>
        public const string LockScreenKey = "LockScreenSettings_{0}";
        public const string LockScreenImageGeneratedKey = "LockScreenImageGeneratedOn_{0}";
        public const string LockScreenImagesDownloadedKey = "LockScreenUrisDownloadedOn_{0}";
        public const string LastLoggedInUserId = "LastLoggedInUserId";

        /// <summary>
        /// The three lock screen spans are separate: the image address list is refreshed daily, a
        /// generated image is kept for seven days, and images are generated every 120 minutes (two
        /// hours).
        /// </summary>
        public static readonly TimeSpan LockScreenImageUriRefreshTimeSpan = TimeSpan.FromDays(1);
        public static readonly TimeSpan LockScreenGeneratedImageLifeTimeSpan = TimeSpan.FromDays(7);
        public static readonly TimeSpan LockScreenImageGenerationInterval = TimeSpan.FromMinutes(120);

        public const string AppSettingsKey = "app.settings";
        /// <summary>
        /// The PageIdentifier, CalendarEvent and CalendarUser prefixes each end in a colon, so a
        /// prefix and the id that follows it can be split at that colon.
        /// </summary>
        public const string PageIdentifier = "page:";
        /// <summary>
        /// With user id 42 this formats to "user.42.settings". AppSettingsKey has no placeholder
        /// and holds settings shared by all accounts.
        /// </summary>
        public const string UserSettingsKey = "user.{0}.settings";

        public const int NumberOfLockScreenImagesToGenerate = 5;

        public const string LockScreenImagesFolderName = "LockScreenImages";

        public static class App
        {
            public const string PushChannelName = "FacebookPushNotificationsChannel";

            public const string IncomingCallTaskName = "PhoneVoIPApp.IncomingCallTask";
            public const string KeepAliveTaskName = "PhoneVoIPApp.KeepAliveTask";

            /// <summary>
            /// Backing field for Version, filled on first read. It has no initializer, so it starts
            /// null until ReadApplicationVersion runs.
            /// </summary>
            private static string version;

            public static string Version
            {
                get
                {
                    // The check uses IsNullOrWhiteSpace rather than a null check. If the manifest
                    // yields a null or blank version, nothing usable is cached and the next read
                    // opens the manifest again.
                    if (string.IsNullOrWhiteSpace(version))
                    {
                        version = ReadApplicationVersion();
                    }

                    return version;
                }
            }

            /// <summary>
            /// Reads the Version attribute of the first App element in WMAppManifest.xml. Any
            /// exception while opening or reading the file returns the fixed fallback string
            /// instead, so Version never throws.
            /// </summary>
            private static string ReadApplicationVersion()
            {
                try
                {
                    // XmlXapResolver resolves the relative file name against the installed
                    // application package, which lets XmlReader.Create open a file shipped inside
                    // the app.
                    var settings = new XmlReaderSettings
                    {
                        XmlResolver = new XmlXapResolver()
                    };

                    using (XmlReader rdr = XmlReader.Create("WMAppManifest.xml", settings))
                    {
                        // The result of ReadToDescendant is not checked. If no App element is
                        // found, GetAttribute reads from wherever the reader stopped, and that
                        // result is returned as it is.
                        rdr.ReadToDescendant("App");
                        return rdr.GetAttribute("Version");
                    }
                }
                catch (Exception)
                {
                    return "5.0.0.0";
                }
            }

            /// <summary>
            /// Built once during type initialization of App, so it captures the version label text
            /// and the version at that moment. Later changes to StringLibrary.LabelVersion are not
            /// reflected. Reading it also triggers the manifest read through Version.
            /// </summary>
            public static readonly string VersionFormatted
                = string.Format("{0} {1}", StringLibrary.LabelVersion, Version);
        }

        public static class BasePage
        {
            /// <summary>
            /// Despite the name, this is a TimeSpan of 1.5 seconds, not a number. Callers read it
            /// as a duration, for example through TotalSeconds or TotalMilliseconds.
            /// </summary>
            public static readonly TimeSpan BackNavRefreshTimeoutInSeconds = TimeSpan.FromSeconds(1.5);
        }

        public static class Logging
        {
            /// <summary>
            /// Upper bound of 30000 on the length of emailed log content. Anything longer has to be
            /// cut to fit.
            /// </summary>
            public const int MaxEmailLength = 30000;

            /// <summary>
            /// Both log file paths start with "/", so they name files at the root of the storage
            /// they are opened in.
            /// </summary>
            public const string LogFile = "/Log.txt";
            public const string FatalErrorLogFile = "/FatalErrorLog.txt";

            /// <summary>
            /// The single {0} is filled with the user's text, which appears after the prompt line
            /// and a blank line.
            /// </summary>
            public const string FeedbackBody = "I was doing the following:\n\n{0}";
            public const string FeedbackEmail = "feedback@support.example";
            /// <summary>
            /// Both subjects are formatted once during Logging's type initialization and embed
            /// Constants.App.Version. Touching either one therefore initializes App and reads the
            /// manifest if that has not already happened.
            /// </summary>
            public static readonly string FeedbackErrorSubject = string.Format("Facebook Error ({0})", Constants.App.Version);
            public static readonly string FeedbackSubject = string.Format("Facebook Feedback ({0})", Constants.App.Version);
        }

        public const string CalendarEvent = "event:";
        public const string CalendarUser = "user:";

        public static class Places
        {
            /// <summary>
            /// A Bing Maps REST static map request. {0},{1} is the centre point, 16 is the fixed
            /// zoom level, and {2},{3} is the image width and height.
            /// </summary>
            public const string BingMapsUri = @"http://dev.virtualearth.net/REST/v1/Imagery/Map/Road/{0},{1}/16?mapSize={2},{3}&mapVersion=v1&key=YOUR_BING_MAPS_KEY";
            /// <summary>
            /// Same as BingMapsUri, but the pp pushpin reuses {0},{1}, so the pin sits at the map
            /// centre, and {4} supplies the pin label. The label has to be escaped by the caller.
            /// </summary>
            public const string BingMapsUriWithLabels = @"http://dev.virtualearth.net/REST/v1/Imagery/Map/Road/{0},{1}/16?mapSize={2},{3}&pp={0},{1};21;{4}&mapVersion=v1&key=YOUR_BING_MAPS_KEY";

            /// <summary>
            /// All distances here are in metres: a search radius of 750 and name search, nearby and
            /// check-in limits of 3000 each.
            /// </summary>
            public const double NearbyThreshold = 3000.0; // 3Km threshold for a place to be considered "nearby"
            public const double SearchRadius = 750.0;

            public const double PlaceNameSearchRadius = 3000.0;

            public const double MaximumCheckinDistance = 3000;
            /// <summary>
            /// A location fix older than 45 seconds counts as expired.
            /// </summary>
            public static readonly TimeSpan LocationExpiration = TimeSpan.FromSeconds(45);

            /// <summary>
            /// An integer number of metres, unlike the double distances above.
            /// </summary>
            public const int MovementThresholdInMeters = 300;
        }

        public static class CacheLifetimes
        {
            public static readonly TimeSpan Albums = TimeSpan.FromDays(1);
            /// <summary>
            /// Feed-like data (notifications, home page, requests, thread list, feed, default)
            /// expires after 15 minutes. Albums, friends, events, photo collages and profiles last
            /// a day, and notes last three days.
            /// </summary>
            public static readonly TimeSpan Notifications = TimeSpan.FromMinutes(15);
            public static readonly TimeSpan HomePage = TimeSpan.FromMinutes(15);
            public static readonly TimeSpan Friends = TimeSpan.FromDays(1);
            public static readonly TimeSpan Notes = TimeSpan.FromDays(3);
            public static readonly TimeSpan Events = TimeSpan.FromDays(1);
            public static readonly TimeSpan Requests = TimeSpan.FromMinutes(15);
            public static readonly TimeSpan ThreadList = TimeSpan.FromMinutes(15);
            public static readonly TimeSpan Feed = TimeSpan.FromMinutes(15);
            /// <summary>
            /// MaxValue marks alerts as never expiring. DateTime.Add with this value throws
            /// ArgumentOutOfRangeException, so an expiry check against it has to compare elapsed
            /// time rather than add it to a timestamp.
            /// </summary>
            public static readonly TimeSpan Alerts = TimeSpan.MaxValue;
            public static readonly TimeSpan PhotoCollage = TimeSpan.FromDays(1);
            public static readonly TimeSpan Default = TimeSpan.FromMinutes(15);
            public static readonly TimeSpan UserProfile = TimeSpan.FromDays(1);
        }

        public static class Images
        {
            public const string ImageDir = "Images";

            /// <summary>
            /// Name of the file that records expiry dates for cached images in the Images
            /// directory.
            /// </summary>
            public const string ExpirationDatesFile = "ImageMetadata";

            /// <summary>
            /// A byte limit of 15000 per image.
            /// </summary>
            public const long MaxImageSizeInBytes = 15000;

            /// <summary>
            /// Images without their own expiry are kept for seven days.
            /// </summary>
            public static readonly TimeSpan DefaultImageExpiration = TimeSpan.FromDays(7);
        }

        public static class ShakeDetection
        {
            /// <summary>
            /// Detection needs 3 readings past the 0.3 threshold. The 2-second ShakeBreak is the
            /// pause that goes with it.
            /// </summary>
            public const double ShakeThreshold = 0.3;
            public const int RequiredShakes = 3;
            public static readonly TimeSpan ShakeBreak = TimeSpan.FromSeconds(2);
        }

        public static class MediaFormats
        {
            /// <summary>
            /// Returns a new list on each read: the four photo extensions followed by the eight
            /// video extensions, twelve entries in total. The photo extensions are written out
            /// again here rather than taken from SupportedPhotoUploadExtensions, so an added photo
            /// type has to go in both places.
            /// </summary>
            public static System.Collections.Generic.IList<string> SupportedMediaUploadExtensions
            {
                get
                {
                    // A fresh list per call means a caller can add or remove entries without
                    // changing what the next caller sees.
                    var results
                        = new System.Collections.Generic.List<string>();

                    // Entries are lowercase with a leading dot. A case-sensitive List.Contains
                    // finds ".jpg" but not ".JPG", so callers comparing file names have to
                    // normalise the case first.
                    results.Add(".bmp");
                    results.Add(".jpg");
                    results.Add(".jpeg");
                    results.Add(".png");

                    results.AddRange(
                        SupportedVideoUploadExtensions);

                    return results;
                }
            }

            public static System.Collections.Generic.IList<string> SupportedPhotoUploadExtensions
            {
                get
                {
                    var results
                        = new System.Collections.Generic.List<string>();

                    results.Add(".bmp");
                    results.Add(".jpg");
                    results.Add(".jpeg");
                    results.Add(".png");

                    return results;
                }
            }

            public static System.Collections.Generic.IList<string> SupportedVideoUploadExtensions
            {
                get
                {
                    var results
                        = new System.Collections.Generic.List<string>();

                    results.Add(".3g2");
                    results.Add(".3gp");
                    results.Add(".3gpp");
                    results.Add(".mp4");
                    results.Add(".mpeg4");
                    results.Add(".m4v");
                    results.Add(".mov");
                    results.Add(".wmv");

                    return results;
                }
            }
        }

        public static class CacheKeys
        {
            /// <summary>
            /// Keys are made unique by formatting in ids, for example Album with arguments 1, 2, 3
            /// and 4 gives "Album_1_2_3_4". Keys without placeholders are shared by every account
            /// that uses them.
            /// </summary>
            public const string Album = "Album_{0}_{1}_{2}_{3}";
            public const string Albums = "Albums_{0}";
            public const string AppNotifications = "AppNotifications_{0}";
            public const string Events = "Events_{0}";
            public const string Event = "Event_{0}";
            public const string Feed = "Feed_{0}_{1}";
            /// <summary>
            /// The view state and viewport keys take two values. The same feed with a different
            /// second argument gets its own entry.
            /// </summary>
            public const string HomeFeedViewPort = "HomeFeedViewPort_{0}_{1}";
            public const string EventDetailsFeedViewState = "EventDetailsFeedViewPort_{0}_{1}";
            public const string FriendsListFeedViewState = "FriendsListFeedViewState_{0}_{1}";
            public const string GroupFeedViewState = "GroupFeedViewState_{0}_{1}";
            public const string Timeline = "Timeline_{0}_{1}_{2}";
            public const string FriendCheckins = "FriendCheckins";
            public const string FriendList = "FriendList_{0}";
            public const string FriendLists = "FriendLists";
            public const string FriendImages = "FriendImages";
            public const string FavouriteFriends = "FavouriteFriends";
            public const string Friends = "Friends_{0}";
            public const string RecentFriends = "RecentFriends";
            public const string LikeImages = "LikeImages_{0}";
            public const string PhotoImages = "PhotoImages_{0}";
            public const string UserFriends = "UserFriends_{0}";
            public const string UserSubscriptions = "Subscriptions_{0}";
            public const string UserSubscribers = "Subscribers_{0}";
            public const string Group = "Group_{0}";
            public const string HomePage = "HomePage";
            public const string Note = "Note_{0}";
            public const string Notes = "Notes_{0}";
            public const string Notifications = "Notifications_{0}"; // The userid ensures that the next time someone logs in they don't see old data
            public const string Page = "Page_{0}";
            public const string PageInfo = "PageInfo_{0}";
            /// <summary>
            /// The owned and not-owned page lists use different prefixes, so switching between
            /// these two logins for the same {0} never returns the other list.
            /// </summary>
            public const string PageList = "PageList_{0}"; // When not owner is logged in
            public const string PageListOwned = "PageList_Owned_{0}"; // When the page owner is logged in
            public const string PhotoCollage = "PhotoCollage_{0}";
            public const string PhotosForUser = "PhotosForUser_{0}";
            public const string Place = "Place_{0}";
            public const string Post = "Post_{0}";
            public const string UserInfo = "UserInfo_{0}";
            public const string Profile = "Profile_{0}";
            public const string ProfileInfo = "ProfileInfo_{0}";
            public const string Requests = "Requests_{0}";
            public const string UnifiedThread = "UnifiedThread_{0}";
            public const string UnifiedThreadWithMessagesAndEvents = "UnifiedThreadMessagesEvents_{0}";
            public const string UnifiedThreadList = "UnifiedThreadList_{0}_{1}";
            public const string Photo = "Photo_{0}";
            public const string Alerts = "Alerts";
            public const string UserGroups = "UserGroups_{0}";
            /// <summary>
            /// GroupInfo formats to the same text as Group, so for the same id both constants name
            /// one and the same cache entry.
            /// </summary>
            public const string GroupInfo = "Group_{0}";
            public const string GroupDetails = "GroupDetails_{0}";
            /// <summary>
            /// Stored per {0} alongside the cached Notifications entry, under its own key.
            /// </summary>
            public const string NotificationsLastViewedOn = "NotificationsLastViewedOn_{0}";
            public const string PrivacySettings = "PrivacySettings_{0}";
            public const string DefaultPrivacySetting = "DefaultPrivacySetting_{0}";
        }

        public static class Chat
        {
            /// <summary>
            /// Domain used for XMPP addresses in chat.
            /// </summary>
            public const string XmppDomain = "chat.facebook.com";

            /// <summary>
            /// The namespaces are wrapped in braces, the {namespace}local expanded-name form used
            /// by LINQ to XML names. Show concatenates to "{jabber:client}show", while the other
            /// names here carry no namespace.
            /// </summary>
            public const string Namespace = "{jabber:client}";
            public const string ChatStatesNamespace = "{http://jabber.org/protocol/chatstates}";

            public const string Body = "body";
            /// <summary>
            /// Composing and Active are chat-state element names, used with ChatStatesNamespace.
            /// </summary>
            public const string Composing = "composing";
            public const string From = "from";
            public const string Jid = "jid";
            public const string Message = "message";
            public const string Name = "name";
            public const string To = "to";
            public const string Type = "type";
            public const string Unavailable = "unavailable";

            public const string Show = Namespace + "show";
            public const string Active = "active";
        }

        public static class DiskCache
        {
            /// <summary>
            /// Folder name for the on-disk data cache, separate from the Images directory.
            /// </summary>
            public const string Directory = "DataCache";
        }

        public static class FriendService
        {
            /// <summary>
            /// At most 20 recent friends are kept. Friends are requested 500 per page.
            /// </summary>
            public const int MaxRecentFriends = 20;
            public const int PageSize = 500;
        }

        public static class Lists
        {
            /// <summary>
            /// More items start loading when the list shows its third item from the end, so the
            /// next page is already on its way before the bottom is reached.
            /// </summary>
            public const int NumberOfItemsFromTheBottomToTriggerLoadingMore = 3;
        }

        public static class Maps
        {
            public const string ApplicationID = "YOUR_MAPS_APPLICATION_ID";
            public const string AuthenticationToken = "YOUR_MAPS_AUTHENTICATION_TOKEN";
        }

        public static class Media
        {
            public const string YouTubeUrl = "http://www.youtube.com/";
            /// <summary>
            /// {0} is the video id placed after watch?v=. YouTubeUrl is the site root without a
            /// path.
            /// </summary>
            public const string YouTubeFixedUrl = "http://www.youtube.com/watch?v={0}";
        }

        public static class Pages
        {
            /// <summary>
            /// Uses the "/Assembly;component/path" form, so the login page loads from that library
            /// assembly rather than the app. The clearBackStack flag travels as a query key with no
            /// value.
            /// </summary>
            public const string Login = "/Facebook.Common.UI;component/Views/Login.xaml?clearBackStack";

            public const string Album = "/Views/Album.xaml?AlbumId={0}&UserId={1}";
            public const string Events = "/Views/Events.xaml";
            public const string EventDetail = "/Views/EventDetail.xaml?id={0}";
            public const string Home = "/Views/Home.xaml";
            public const string HomeNewsFeed = "/Views/Home.xaml?newsFeed";
            public const string MessageDetail = "/Views/MessageDetail.xaml";
            public const string NewsFeed = "/Views/NewsFeed.xaml";
            public const string Photo = "/Views/Photo.xaml";
            /// <summary>
            /// The source=toast parameter separates openings from a toast notification from
            /// ordinary navigation to the same Photo page.
            /// </summary>
            public const string PhotoFromToast = "/Views/Photo.xaml?PhotoId={0}&UserId={1}&source=toast";
            public const string UserProfile = "/Views/Profile/Profile.xaml?id={0}";
            public const string Profile = "/Views/Profile/Profile.xaml";
            public const string UserProfileWithName = "/Views/Profile/Profile.xaml?id={0}&name={1}";
            /// <summary>
            /// PostId={0}_{1} joins two ids with an underscore into one value, for example 10 and
            /// 20 give PostId=10_20.
            /// </summary>
            public const string PostCommentsFromToast = "/Views/PostComments.xaml?PostId={0}_{1}&FeedType=GroupWall";
            public const string ClearSearchParameterName = "clearSearch";

            public const string About = "/Views/Profile/About.xaml?id={0}";
            public const string FriendRequests = "/Views/Jewels.xaml?id=1";
            public const string NotificationsJewelAndRefresh = "/Views/Jewels.xaml?id=3&isRefresh=true";
            public const string Friends = "/Views/Profile/Friends.xaml?id={0}";
            public const string Likes = "/Views/Profile/Likes.xaml?id={0}";
            public const string UserLikes = "/Views/Profile/Likes.xaml";
            public const string Photos = "/Views/Profile/Photos.xaml?id={0}";
            /// <summary>
            /// Takes six arguments in order. Image addresses in {4} contain characters such as :, /
            /// and &amp;, so they have to be escaped before formatting.
            /// </summary>
            public const string PhotoDetail = "/Views/Photo.xaml?PhotoId={0}&AlbumId={1}&IsTagAlbum={2}&UserId={3}&ExistingPhotoUri={4}&ShowMostRecentPhoto={5}";
            public const string MessageAttachmentDetail = "/Views/MessageAttachment.xaml?ThreadId={0}&InitialImageUri={1}";
            public const string GroupPhotoDetail = "/Views/Photo.xaml?PhotoId={0}&GroupId={1}&IsTagAlbum={2}&ExistingPhotoUri={3}";
            public const string PagePhotoDetail = "/Views/Photo.xaml?PhotoId={0}&PageId={1}&IsTagAlbum={2}&ExistingPhotoUri={3}";
            public const string Subscribers = "/Views/Profile/Subscribers.xaml?id={0}";
            public const string Subscriptions = "/Views/Profile/Subscriptions.xaml?id={0}";
            public const string PageDetail = "/Views/Pages/PageDetail.xaml?id={0}";
            public const string PageDetailWithOthersPosts = "/Views/Pages/PageDetail.xaml?id={0}&postFilter=others";
            public const string PageDetailWithName = "/Views/Pages/PageDetail.xaml?id={0}&name={1}";
            public const string PageDetailWithUserId = "/Views/Pages/PageDetail.xaml?id={0}&UserId={1}";
            public const string PageInfo = "/Views/Pages/PageInfo.xaml?id={0}";
            public const string PageAbout = "/Views/Pages/PageAbout.xaml?id={0}";
            public const string Search = "/Views/Search.xaml";
            public const string Notes = "/Views/Notes.xaml";
            public const string NoteDetail = "/Views/NoteDetail.xaml";
            public const string PostComments = "/Views/PostComments.xaml";
            public const string FriendFeed = "/Views/FriendFeed.xaml";
            public const string NewNote = "/Views/NewNote.xaml";
            public const string NewAlbum = "/Views/NewAlbum.xaml";
            /// <summary>
            /// Album name, description and place name are user text placed directly into the query.
            /// Unescaped &amp; or = in them would break the parameters read by NewAlbum.xaml.
            /// </summary>
            public const string EditAlbum = "/Views/NewAlbum.xaml?id={0}&name={1}&description={2}&placename={3}";
            public const string NewMessage = "/Views/NewMessage.xaml";
            public const string Places = "/Views/Places.xaml";
            public const string PlaceDetail = "/Views/PlaceDetail.xaml";
            public const string PlaceMap = "/Views/PlaceMap.xaml";
            public const string NewAlbumPlaces = "/Views/Places.xaml?id={0}&name={1}&description={2}";
            public const string NewPlace = "/Views/NewPlace.xaml";
            public const string PlaceCheckIn = "/Views/PlaceCheckIn.xaml";
            public const string FriendListDetail = "/Views/FriendList/FriendListDetail.xaml?id={0}";
            public const string FriendListInfo = "/Views/FriendList/FriendListInfo.xaml?id={0}";
            public const string PageSearch = "/Views/PageSearch.xaml";
            public const string EventSearch = "/Views/EventSearch.xaml";
            public const string NewPost = "/Views/NewPost.xaml";
            /// <summary>
            /// Only the file name, matching the last segment of StartupFeedOptions, so it can be
            /// compared against the current page's path.
            /// </summary>
            public const string WelcomePageName = "WelcomeBeta.xaml";
            public const string StartupFeedOptions = "/Views/StartupFeedOptions/WelcomeBeta.xaml?clearBackStack=1";

            public const string StartupFeedOptionsToast = "/Views/StartupFeedOptions/ToastAdvert.xaml";
            public const string StartupFeedOptionsDoubleToast = "/Views/StartupFeedOptions/DuplicateToastAdvert.xaml";
            public const string StartupFeedOptionsLockScreen = "/Views/StartupFeedOptions/LockscreenAdvert.xaml";
            public const string StartupFeedOptionsNativeIntegration = "/Views/StartupFeedOptions/NativeIntegration.xaml";
            public const string StartupFeedOptionsLockScreenComposer = "/Views/AppSettings/LockScreen.xaml?fromStartScreen=true";

            /// <summary>
            /// Groups and PageList open the same Friends page and differ only in the selectedPivot
            /// value.
            /// </summary>
            public const string Groups = "/Views/Friends.xaml?selectedPivot=3";
            public const string GroupDetail = "/Views/Groups/GroupDetail.xaml?id={0}";
            public const string PageList = "/Views/Friends.xaml?selectedPivot=2";

            public const string PhotosOfCurrentUser = "/Views/PhotosOfX.xaml";
            public const string PhotosOfOtherUser = "/Views/PhotosOfX.xaml?UserId={0}&UserName={1}";

            /// <summary>
            /// {2} sets CommentsLikesMode. The other parameters follow the PhotoDetail pattern
            /// without an album id.
            /// </summary>
            public const string PostPhoto = "/Views/Photo.xaml?PhotoId={0}&UserId={1}&CommentsLikesMode={2}&ExistingPhotoUri={3}";

            public const string GroupMembers = "/Views/Groups/GroupMembers.xaml?id={0}";
            public const string GroupInfo = "/Views/Groups/GroupInfo.xaml?id={0}";

            public const string GroupPhotos = "/Views/Album.xaml?GroupId={0}&GroupName={1}";
            public const string PagePhotos = "/Views/Album.xaml?PageId={0}";


            /// <summary>
            /// {1} and {2} give the feed type and the feed owner's id for the post {0}.
            /// </summary>
            public const string SharePost
                = "/Views/SharePost.xaml?id={0}&FeedType={1}&FeedUserId={2}";

            public const string PostCommentsAndLikes = "/Views/LikesCommentsOverlay.xaml?PostId={0}&Source={1}&FeedType={2}&ShowComments={3}&GraphPhotoId={4}";

            /// <summary>
            /// Six arguments in order: post id, feed type, feed owner id, comment count, like count
            /// and mode.
            /// </summary>
            public const string PostDetails = "/Views/PostComments.xaml?PostId={0}&FeedType={1}&FeedUserId={2}&CommentCount={3}&LikeCount={4}&Mode={5}";
        }

        public static class RealTimeUpdates
        {
            /// <summary>
            /// Subscribes a device for push updates. {2} is the push channel address, which itself
            /// contains :// and query characters and therefore has to be escaped before formatting.
            /// </summary>
            public const string PushServiceLocation = "https://push.example/subscriptions?uid={0}&tileOnly={1}&uri={2}&deviceVersion={3}&deviceId={4}";
            public const string CustomTileLocationRoot = "http://push.example";
        }

        public static class Settings
        {
            public const string PrivacyPolicy = "http://m.facebook.com/policy.php";
            public const string Terms = "http://m.facebook.com/terms.php";
            public const string UserVoice = "https://appfeedback.example/";

            /// <summary>
            /// These settings routes take no parameters, unlike most routes in Pages.
            /// </summary>
            public const string Hub = "/Views/AppSettings/Settings.xaml";
            public const string Notifications = "/Views/AppSettings/Notifications.xaml";
            public const string LockScreen = "/Views/AppSettings/LockScreen.xaml";
            public const string PeopleHubSettings = "/Views/AppSettings/PeopleHub.xaml";
            public const string Location = "/Views/AppSettings/LocationServices.xaml";
            public const string ShakeToRefresh = "/Views/AppSettings/Refresh.xaml";
            public const string Cache = "/Views/AppSettings/CacheExpiry.xaml";
            public const string About = "/Views/AppSettings/About.xaml";
            public const string Feedback = "/Views/AppSettings/Feedback.xaml";
            public const string EmailFeedback = "/Views/AppSettings/EmailFeedback.xaml";

            /// <summary>
            /// A fixed page id rather than a placeholder, so the route always opens that single
            /// page.
            /// </summary>
            public const string Wall = "/Views/Pages/PageDetail.xaml?id=332837726772540";
            /// <summary>
            /// The {0} user value sits after the # fragment marker, so it goes to the mobile site's
            /// page script rather than the server's query string.
            /// </summary>
            public const string TermsAndPolicies = "https://m.facebook.com/policy.php?_rdr#%21/policies?__user={0}";
            public const string PrivacySettingsUri = "https://m.facebook.com/settings";
        }
    }
}
