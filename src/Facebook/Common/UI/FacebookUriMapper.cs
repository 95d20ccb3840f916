/*
 * Rewrites each navigation URI handed to this UriMapperBase override into a relative app page URI,
 * based on deep-link markers in the URI text or on activation arguments stored on the mapper.
 * MapUri URL-decodes the URI and returns login page URIs unchanged. Otherwise it tests, in a fixed
 * order, for scheme-style links, system toast taps, notification toasts carrying a type parameter,
 * share and appointment activations, and people-extension launches, and the first test that
 * matches decides the target. Scheme links go through GetScheme and a switch that builds page URIs
 * from values pulled by GetQuerystringValue. Both toast paths turn a ToastTypes value and one
 * parameter into a page through DeepLinkUriFromType. Values copied into built URIs are re-escaped
 * with EncodeQueryValue, and a URI matching no rule is returned as it came in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Facebook.Extensions;
using Facebook.Common.Instrumentation;
using Facebook.Common.UI.Services;
using Facebook.Common.UI;
using Facebook.Common.UI.Controls;
using Facebook.Services;
using System.Windows.Navigation;
using Windows.ApplicationModel.Activation;
using Facebook.Models;
using Windows.ApplicationModel.Core;
using Windows.Foundation.Collections;
using Microsoft.Phone.Shell;

namespace Facebook.Common.UI
{
    /// <summary>
    /// Uri Mapper, returns the redirected Uri. 
    /// </summary>
    /// <see href="http://msdn.microsoft.com/en-us/library/ee681862">Marketplace Deep Link</see>
    /// <see href="http://msdn.microsoft.com/en-us/library/windows/apps/jj206994(v=vs.105).aspx">Wallpaper Deep Link</see>
    /// <see href="http://blogs.windows.com/windows_phone/b/wpdev/archive/2013/09/18/show-windows-phone-app-details-for-your-single-device-universal-windows-app.aspx">Contact Deeplink</see>
    /// <see href="http://msdn.microsoft.com/en-us/library/windows/apps/jj867332(v=vs.105).aspx">Toast Deep Link</see>
    public class FacebookUriMapper : UriMapperBase
    {
        // Query Strings Keys
        public const string FromExternalString = "FromExternal";
        public const string LaunchedFromOSLockScreenSettings = "wallpapersettings";
        public const string LaunchedFromOSContactTileStatusUpdate = "action=post_update";
        public const string LaunchedFromOSContactTileCheckin = "action=check_in";
        public const string LaunchFromOSContactWriteOnWall = "action=post_to_contact";
        public const string LaunchFromOSPhotoApp = "action=viewonlinemedia";
        public const string AuthorizeScheme = "fbconnect://authorize";
        public const string ContactCardExtensionScheme = "action=show_contact";
        public const string SchemeName = "fb:";
        public const string LaunchFromTile = "=FromTile";
        public const string WallpaperSettings = "WallpaperSettings";
        public const string Protocol = "/Protocol";
        public const string PeopleExtension = "/peopleextension";
        public const string PeopleExtensionHandleError = "/peopleextension?action=handle_error";
        public const string SSOSchemeName = "fbconnect:";
        public const string ToastFieldKey = "field";
        public const string ToastNavigation = "navigatedfrom=toast";
        public const string ToastNavigationKey = "NavigatedFrom";
        public const string ToastNavigationValue = "Toast";
        public const string ToastParametersKey = "param";
        public const string IdKey = "id=";
        public const string UserIdKey = "userid=";
        private const string TextKey = "text=";

        /// <summary>
        /// Substrings that mark a URI as a scheme navigation. IsSchemeNavigation returns true when
        /// the lowercased, decoded URI contains any entry. Adding an entry therefore sends matching
        /// URIs through GetSchemeDeeplinkUri ahead of every toast check in MapUri.
        /// </summary>
        private static List<string> SchemeUris = new List<string>
        { 
            SchemeName, LaunchedFromOSLockScreenSettings,   LaunchedFromOSContactTileStatusUpdate, LaunchedFromOSContactTileCheckin,
            ContactCardExtensionScheme, LaunchFromOSContactWriteOnWall, LaunchFromOSPhotoApp,   LaunchFromTile,
            WallpaperSettings, Protocol, SSOSchemeName
        };

        /// <summary>
        /// Holds the query text, without its '?', of the most recent scheme navigation, as set by
        /// GetSchemeDeeplinkUri. It is static, so all mapper instances share it, and other kinds of
        /// navigation leave it as it was.
        /// </summary>
        public static string InvokedRawQueryString { get; private set; }

        /// <summary>
        /// When this is not null, MapUri turns a navigation to exactly "/Views/Home.xaml" into the
        /// new-post page in share mode. MapUri never resets it, so each such navigation is
        /// redirected for as long as it stays set.
        /// </summary>
        public ShareTargetActivatedEventArgs ShareTargetActivatedEventArgs { get; set; }
        /// <summary>
        /// When its RoamingId contains "event:" or "user:", a navigation to exactly
        /// "/Views/Home.xaml" is sent to the event or profile page. MapUri sets it back to null
        /// once used, so only the first such navigation is redirected.
        /// </summary>
        public AppointmentsProviderShowAppointmentDetailsActivatedEventArgs AppointmentsProviderShowAppointmentDetailsActivatedEventArgs { get; set; }


        /// <summary>
        /// Decoded copy of the URI given to the last MapUri call. The helper methods take their own
        /// tempUri parameter and read that instead of this field.
        /// </summary>
        private string tempUri;


        // Parses URI for deeplink routing
        public override Uri MapUri(Uri uri)
        {
            // Ensure uri is not encoded
            tempUri = HttpUtility.UrlDecode(uri.ToString());

            // This prevents a bug where when a deeplink occurs, the frame nav URI is changed to
            // that of login.xaml, even though the page shown is what it should be.
            if (!IsGoingToLoginPage(tempUri))
            {
                // Check if the URI is a scheme navigation
                if (IsSchemeNavigation(tempUri))
                {
                    // If so, return the URI that should be navigated to
                    return GetSchemeDeeplinkUri(tempUri);
                }

                // If the navigation is from a toast, return that URI (or the default protocol Uri)
                if (IsToastNavigation(tempUri))
                {
                    // GetToastDeeplinkUri receives the original Uri rather than the decoded text
                    // and reads its query through QueryStringToDictionary.
                    return GetToastDeeplinkUri(uri);
                }

                // check for social integration notifications
                if (IsFBSentToast(tempUri))
                {
                    // Reached for URIs containing "?type=" that matched neither a scheme marker
                    // nor the toast marker. A URI ending in "?type=large" is excluded here and
                    // falls through to the later checks.
                    return GetFBToastDeeplinkUri(uri);
                }

                // go to compose if opened from share charm 
                if (IsShareTarget(tempUri))
                {
                    // The share target lands on the new-post page for the current user's own feed,
                    // in share mode. Nothing from the shared content is placed in this URI.
                    return new Uri(string.Format("{0}?FeedType={1}&FeedUserId={2}&Mode=share", "/Views/NewPost.xaml", FeedType.Me, AuthenticationService.Instance.AppSettings.CurrentUserId), UriKind.Relative);
                }

                // Appointment activations arrive as a plain navigation to the home page, so the
                // RoamingId of the stored arguments decides the target, not the URI.
                if (IsAppointmentDetail(tempUri))
                {
                    // RoamingId holds a prefixed id such as "event:123". It is read before the
                    // property is cleared on the next line, and GetId then yields "123".
                    var appointmentData = AppointmentsProviderShowAppointmentDetailsActivatedEventArgs.RoamingId.ToString();
                    // Clearing the arguments makes IsAppointmentDetail and IsProfile false for
                    // later navigations, so the home page can be reached normally afterwards.
                    AppointmentsProviderShowAppointmentDetailsActivatedEventArgs = null;
                    var eventId = GetId(appointmentData);
                    // For RoamingId "event:123" the result is
                    // "/Views/EventDetail.xaml?id=123&FromExternal=true".
                    return new Uri(string.Format("{0}?id={1}&{2}=true", "/Views/EventDetail.xaml", eventId, FromExternalString), UriKind.Relative);
                }

                // Same flow as the event case, but for a RoamingId containing "user:". The event
                // check runs first, so a RoamingId containing both prefixes goes to the event
                // page.
                if (IsProfile(tempUri))
                {
                    var appointmentData = AppointmentsProviderShowAppointmentDetailsActivatedEventArgs.RoamingId.ToString();
                    AppointmentsProviderShowAppointmentDetailsActivatedEventArgs = null;
                    var userId = GetId(appointmentData);
                    // The profile URI gets no FromExternal flag, unlike the event page URI above.
                    return new Uri(string.Format("{0}?id={1}", "/Views/Profile/Profile.xaml", userId), UriKind.Relative);
                }

                // The handle-error URI "/peopleextension?action=handle_error" also contains
                // "/peopleextension". It is excluded here and caught by the next check instead.
                if (IsManagePeopleExtension(tempUri) && !IsHandleErrorForPeopleExtension(tempUri))
                {
                    // Until the startup feed options flag is set in the user settings, the people
                    // extension opens the home page instead of the people hub settings page.
                    if (!AuthenticationService.Instance.UserSettings.StartupFeedOptionsSet81)
                    {
                        return new Uri("/Views/Home.xaml", UriKind.Relative);
                    }
                    return new Uri("/Views/AppSettings/PeopleHub.xaml", UriKind.Relative);
                }

                // People extension error launches go straight to the home page.
                if (IsHandleErrorForPeopleExtension(tempUri))
                {
                    return new Uri("/Views/Home.xaml", UriKind.Relative);
                }
            }

            // returns default protocol Uri
            return uri;
        }

        /// <summary>
        /// Builds a query string with no leading '?' by URL-encoding each key and value with
        /// HttpUtility.UrlEncode and joining the pairs with '&amp;'. Pairs follow the dictionary's
        /// enumeration order, and an empty dictionary yields an empty string.
        /// </summary>
        public static string DictionaryToQueryString(Dictionary<string, string> postVariables)
        {
            string postVariableAsString = string.Empty;

            foreach (KeyValuePair<string, string> nameValuePair in postVariables)
            {
                postVariableAsString += HttpUtility.UrlEncode(nameValuePair.Key) + "=" + HttpUtility.UrlEncode(nameValuePair.Value) + "&";
            }

            // Each pair is followed by '&', so the trailing one is trimmed. For {"a":"1","b":"2"}
            // the loop builds "a=1&b=2&" and this returns "a=1&b=2".
            return postVariableAsString.TrimEnd('&');
        }

        /// <summary>
        /// Detects a notification toast by a case-insensitive "?type=" in the URI, for example
        /// "/Views/Home.xaml?type=PhotoComment&amp;id=5". A URI that ends with "?type=large" does
        /// not count.
        /// </summary>
        public static bool IsFBSentToast(string uri)
        {
            var typeToken = "?type=";
            var searchCriteria = uri.ToLower();

            return searchCriteria.Contains(typeToken) && !searchCriteria.EndsWith("?type=large");
        }

        /// <summary>
        /// Returns the text after the first occurrence of key, up to the next '&amp;' or the end of
        /// the string, trimmed and with any leading '=' removed. It returns an empty string when
        /// the key is absent or found at index 0. For key "contact_ids" in
        /// "...?contact_ids=page:7&amp;x=1" the value is "page:7".
        /// </summary>
        private static string GetQuerystringValue(string key, string tempUri)
        {
            int startIndex = tempUri.IndexOf(key);
            if (startIndex > 0)
            {
                var start = startIndex + key.Length;
                var end = tempUri.IndexOf("&", start);
                if (end == -1)
                {
                    end = tempUri.Length;
                }

                // TrimStart('=') lets callers pass keys with or without the '='. With key "url",
                // the text "...url=abc" still yields "abc".
                return tempUri.Substring(start, end - start).Trim().TrimStart('=');
            }
            return string.Empty;
        }

        /// <summary>
        /// Classifies a lowercased URI by testing marker substrings in a fixed order and returning
        /// the first match, or Unknown when none matches. Later tests are skipped once one matches,
        /// so moving a test changes which scheme wins for URIs that contain several markers.
        /// </summary>
        private static DeepLinkScheme GetScheme(string tempUri)
        {
            var schemeSimple = tempUri.ToLower();
            DeepLinkScheme scheme = DeepLinkScheme.Unknown;
            if (schemeSimple.Contains(LaunchedFromOSLockScreenSettings))
            {
                scheme = DeepLinkScheme.LockScreen;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.GroupsScheme))
            {
                scheme = DeepLinkScheme.Group;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.EventsScheme))
            {
                scheme = DeepLinkScheme.Event;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.PagesScheme))
            {
                scheme = DeepLinkScheme.Page;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.UserProfileScheme))
            {
                scheme = DeepLinkScheme.User;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.PhotoScheme))
            {
                scheme = DeepLinkScheme.ProfilePic;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.PhotoIdScheme))
            {
                scheme = DeepLinkScheme.OnlineProfilePic;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.NewPostScheme) || schemeSimple.Contains(LaunchedFromOSContactTileStatusUpdate))
            {
                scheme = DeepLinkScheme.Status;
            }
            else if (schemeSimple.Contains(LaunchedFromOSContactTileCheckin))
            {
                scheme = DeepLinkScheme.Checkin;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.PostScheme))
            {
                scheme = DeepLinkScheme.Post;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.CommentsLikesScheme))
            {
                scheme = DeepLinkScheme.CommentsLikes;
            }
            else if (schemeSimple.Contains(DeepLinkMapper.StatusScheme))
            {
                scheme = DeepLinkScheme.StatusUpdate;
            }
            else if (schemeSimple.Contains(ContactCardExtensionScheme))
            {
                scheme = DeepLinkScheme.ContactCardExtension;
            }
            else if (schemeSimple.Contains(AuthorizeScheme))
            {
                scheme = DeepLinkScheme.SingleSignOn;
            }
            else if (schemeSimple.ToLower().Contains(LaunchFromOSContactWriteOnWall))
            {
                scheme = DeepLinkScheme.WriteOnWall;
            }

            return scheme;
        }

        /// <summary>
        /// Builds the page URI for a scheme navigation. It records the raw query in
        /// InvokedRawQueryString, classifies the URI with GetScheme and fills in query values per
        /// scheme. It then appends the turnstile transition query from CustomApplicationFrame. Most
        /// cases fall back to a list or home page when the needed id is blank.
        /// </summary>
        private Uri GetSchemeDeeplinkUri(string tempUri)
        {
            // Get the Id, if present
            var schemeSimple = tempUri.ToLower();
            // The id is read from the lowercased URI, so it reaches the target page in lower case,
            // while the other values below are read from tempUri in its original case. Each value
            // is re-escaped because MapUri passes in URL-decoded text.
            var previousPage = EncodeQueryValue(GetQuerystringValue(IdKey, schemeSimple));
            string deeplinkUri = string.Empty;
            string target = string.Empty;

            // Keeps the decoded query text after the last '?' so other code can read it through
            // the static property.
            InvokedRawQueryString = GetQueryStringFromUri(tempUri);

            var scheme = GetScheme(tempUri.ToLower());

            switch (scheme)
            {
                case DeepLinkScheme.Group:
                    // A group link with "?id=42" gives
                    // "/Views/Groups/GroupDetail.xaml?id=42&FromExternal=true". With no id, the
                    // home page opens.
                    deeplinkUri = !string.IsNullOrWhiteSpace(previousPage) ? string.Format("{0}?id={1}&{2}=true", "/Views/Groups/GroupDetail.xaml", previousPage, FromExternalString) : "/Views/Home.xaml";
                    break;
                case DeepLinkScheme.Event:
                    deeplinkUri = !string.IsNullOrWhiteSpace(previousPage) ? string.Format("{0}?id={1}&{2}=true", "/Views/EventDetail.xaml", previousPage, FromExternalString) : "/Views/Events.xaml";
                    break;
                case DeepLinkScheme.User:
                    deeplinkUri = !string.IsNullOrWhiteSpace(previousPage) ? string.Format("{0}?id={1}&{2}=true", "/Views/Profile/Profile.xaml", previousPage, FromExternalString) : "/Views/Profile/Profile.xaml";
                    break;
                case DeepLinkScheme.ContactCardExtension:
                    // The contact card passes its contact under "contact_ids". A value like
                    // "page:7" becomes "/Views/Pages/PageDetail.xaml?id=7&FromExternal=true", and
                    // any other non-blank value opens that profile.
                    target = GetQuerystringValue("contact_ids", tempUri);
                    if (target.Contains("page:"))
                    {
                        target = target.Replace("page:", string.Empty);
                        // If stripping "page:" leaves a blank id, the page detail URI is still
                        // built, with an empty id and no FromExternal flag.
                        deeplinkUri = !string.IsNullOrWhiteSpace(target) ? string.Format("{0}?id={1}&{2}=true", "/Views/Pages/PageDetail.xaml", EncodeQueryValue(target), FromExternalString) : string.Format("{0}?id={1}", "/Views/Pages/PageDetail.xaml", EncodeQueryValue(target));
                    }
                    else
                    {
                        deeplinkUri = !string.IsNullOrWhiteSpace(target) ? string.Format("{0}?id={1}&{2}=true", "/Views/Profile/Profile.xaml", EncodeQueryValue(target), FromExternalString) : "/Views/Profile/Profile.xaml";
                    }
                    break;
                case DeepLinkScheme.Page:
                    deeplinkUri = !string.IsNullOrWhiteSpace(previousPage) ? string.Format("{0}?id={1}&{2}=true", "/Views/Pages/PageDetail.xaml", previousPage, FromExternalString) : "/Views/Profile/Likes.xaml";
                    break;
                case DeepLinkScheme.Status:
                    // The text value is escaped and passed to the composer as PostText, and
                    // FeedUserId is the current user's id from AppAndUserSettings.
                    var statusText = EncodeQueryValue(GetQuerystringValue(TextKey, tempUri));
                    deeplinkUri = string.Format("{0}?FeedType={1}&FeedUserId={2}&PostText={3}&{4}=true", "/Views/NewPost.xaml",
                                                 FeedType.Status, AppAndUserSettings.AppSettings.CurrentUserId,
                                                 statusText, FromExternalString);
                    break;
                case DeepLinkScheme.Post:
                    deeplinkUri = !string.IsNullOrWhiteSpace(previousPage) ? string.Format("{0}?PostId={1}&{2}=true", "/Views/PostComments.xaml", previousPage, FromExternalString) : "/Views/Home.xaml";
                    break;
                case DeepLinkScheme.StatusUpdate:
                    {
                        // Opening post from status update tile requires the post ID, not status ID.
                        string userId = EncodeQueryValue(GetQuerystringValue(UserIdKey, tempUri));

                        if (!string.IsNullOrWhiteSpace(previousPage) && !string.IsNullOrWhiteSpace(userId))
                        {
                            // The post id is composed as userid_id, so userid=5 and id=9 give
                            // "/Views/PostComments.xaml?PostId=5_9". Unlike most cases, no
                            // FromExternal flag is added.
                            deeplinkUri = string.Format("/Views/PostComments.xaml" + "?PostId={0}_{1}", userId, previousPage);
                        }
                        else if (!string.IsNullOrWhiteSpace(userId))
                        {
                            // With only a user id, that user's profile opens instead of a post.
                            deeplinkUri = string.Format("/Views/Profile/Profile.xaml" + "?id={0}", userId);
                        }
                        else
                        {
                            deeplinkUri = "/Views/Home.xaml";
                        }
                        break;
                    }
                case DeepLinkScheme.CommentsLikes:
                    {
                        string userId = EncodeQueryValue(GetQuerystringValue(UserIdKey, tempUri));
                        string feedType = EncodeQueryValue(GetQuerystringValue("feedtype=", tempUri));
                        string showComments = EncodeQueryValue(GetQuerystringValue("showcomments=", tempUri));
                        // Both the user id and the id are required, otherwise the home page opens.
                        // The user id is passed as Source, and GraphPhotoId is always empty.
                        deeplinkUri = (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(previousPage))
                            ? string.Format("/Views/LikesCommentsOverlay.xaml" + "?PostId={0}&Source={1}&FeedType={2}&ShowComments={3}&GraphPhotoId={4}",
                            previousPage, userId, feedType, showComments, string.Empty) : "/Views/Home.xaml";
                        break;
                    }
                case DeepLinkScheme.SingleSignOn:
                    // The authorization parameters are copied one by one to the Authorize page.
                    // Missing ones become empty values rather than being left out.
                    var clientId = EncodeQueryValue(GetQuerystringValue("client_id=", tempUri));
                    var scope = EncodeQueryValue(GetQuerystringValue("scope=", tempUri));
                    var redirectUri = EncodeQueryValue(GetQuerystringValue("redirect_uri=", tempUri));
                    var state = EncodeQueryValue(GetQuerystringValue("state=", tempUri));
                    deeplinkUri = string.Format("{0}?client_id={1}&scope={2}&redirect_uri={3}&state={4}", "/Views/Authorize.xaml", clientId, scope, redirectUri, state);
                    break;
                case DeepLinkScheme.LockScreen:
                    deeplinkUri = "/Views/AppSettings/LockScreen.xaml";
                    break;
                case DeepLinkScheme.Checkin:
                    deeplinkUri = string.Format("{0}?IsCheckInMode=true", "/Views/Places.xaml");
                    break;
                case DeepLinkScheme.ProfilePic:
                    // Profile pic or cover photo tile push that was clicked at Lock Screen.  
                    string profilePicUrl = EncodeQueryValue(GetQuerystringValue("url", tempUri));
                    // PhotoId reuses the id value, and the escaped "url" value is passed as
                    // ExistingPhotoUri.
                    deeplinkUri = string.Format("{0}?PhotoId={1}&ExistingPhotoUri={2}&source=toast", "/Views/Photo.xaml", previousPage, profilePicUrl);
                    break;
                case DeepLinkScheme.OnlineProfilePic:
                    // profile picture from the photo app
                    string photoId = EncodeQueryValue(GetQuerystringValue("MediaID", tempUri));
                    // The "MediaID" key is matched with its exact case against the original-case
                    // tempUri, and its value becomes the PhotoId.
                    deeplinkUri = string.Format("{0}?PhotoId={1}", "/Views/Photo.xaml", photoId);
                    break;
                case DeepLinkScheme.WriteOnWall:
                    // The "contact_id" value becomes FeedUserId of the composer URI, with FeedType
                    // Status as in the status case.
                    string contactId = EncodeQueryValue(GetQuerystringValue("contact_id", tempUri));
                    deeplinkUri = deeplinkUri = string.Format("{0}?FeedType={1}&FeedUserId={2}", "/Views/NewPost.xaml",
                                                 FeedType.Status, contactId);
                    break;
                default:
                    // Unknown covers every URI that passed IsSchemeNavigation but matched no
                    // GetScheme test.
                    deeplinkUri = "/Views/Home.xaml";
                    break;
            }

            // The transition query is requested for TurnstileTo on every call, so every scheme
            // target carries that transition setting.
            string page = CustomApplicationFrame.GetToTransitionQueryString(NavigationTransitions.TurnstileTo);

            // When the URI has no query yet, a '?' starts one and every '&' is removed from the
            // transition string. Otherwise the string is appended as it is.
            deeplinkUri += !deeplinkUri.Contains("?") ? "?" + page.Replace("&", string.Empty) : page;

            return new Uri(deeplinkUri, UriKind.Relative);
        }

        /// <summary>
        /// Maps a notification toast URI carrying "type=" to a page. The type value, cut at its
        /// first colon, selects a ToastTypes member, and FindToastParam picks the id from the
        /// query. RemapTypeBasedOnParam may then adjust the type, and DeepLinkUriFromType builds
        /// the target. A non-empty target gets clearBackStack appended, otherwise the home page is
        /// returned without that flag.
        /// </summary>
        private Uri GetFBToastDeeplinkUri(Uri tempUri)
        {
            Dictionary<string, string> queryStringParams = tempUri.QueryStringToDictionary();

            // get toast type
            string toastType = queryStringParams.ContainsKey("type") ? queryStringParams["type"] : string.Empty;
            // For "type=PhotoComment:123" only "PhotoComment" is kept.
            toastType = TrimTextAfterColonIfExists(toastType);

            ToastTypes type = ToastTypes.Unknown;
            // Enum.IsDefined needs the exact member name. A value that differs only in case stays
            // Unknown, even though Enum.Parse would accept it ignoring case.
            if (Enum.IsDefined(typeof(ToastTypes),toastType))
            {
                type = (ToastTypes)Enum.Parse(typeof(ToastTypes), toastType, true);
            }

            string finalParamKey;
            string paramValue = FindToastParam(queryStringParams, type, out finalParamKey);
            // A null key means the type has no parameter list, which includes Unknown. The URI is
            // logged and processing continues with a null value.
            if (finalParamKey == null)
            {
                Log.Write("Invalid toast param key. {0}.", tempUri);
            }

            RemapTypeBasedOnParam(finalParamKey, ref type);
            string defaultUri = "/Views/Home.xaml";
            // A secondary tile URI uses its own original text as the fallback target, so an
            // unmapped shell type or an unrecognized type keeps the tile's URI. Other toasts fall
            // back to an empty string, which leads to the home page.
            string deeplinkUri = IsSecondaryTileNavigation(tempUri.OriginalString) ? tempUri.OriginalString : string.Empty;
            deeplinkUri = DeepLinkUriFromType(paramValue, type, deeplinkUri);

            if (!string.IsNullOrEmpty(deeplinkUri))
            {
                // The flag is added as "&clearBackStack" or "?clearBackStack" depending on whether
                // a query already exists, giving for example
                // "/Views/Jewels.xaml?id=1&clearBackStack".
                if (deeplinkUri.Contains("?"))
                {
                    deeplinkUri += "&clearBackStack";
                }
                else
                {
                    deeplinkUri += "?clearBackStack";
                }
                defaultUri = deeplinkUri;
            }

            return new Uri(defaultUri, UriKind.Relative);
        }

        /// <summary>
        /// Returns the text before the first colon. The input comes back unchanged when it has no
        /// colon or the colon is the first character, and "Discussions:abc" becomes "Discussions".
        /// </summary>
        private string TrimTextAfterColonIfExists(string input)
        {
            int startIndex = input.IndexOf(':');
            if (startIndex > 0)
            {
                return input.Substring(0, startIndex);
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// Tries the keys listed for the type in order and returns the first non-blank value, or an
        /// empty string when all are blank. toastKey ends as the key that produced the value or, if
        /// none did, the last key tried. For Discussions with no post_id but pid=77, it returns
        /// "77" with key "pid". Types with no key list give null for both.
        /// </summary>
        private string FindToastParam(Dictionary<string, string> queryStringParams, ToastTypes toastType, out string toastKey)
        {
            string[] toastParamKey = ToastParamKeyByType(toastType);
            if (toastParamKey == null)
            {
                toastKey = null;
                return null;
            }

            string paramValue = string.Empty;
            toastKey = null;
            foreach (string key in toastParamKey)
            {
                toastKey = key;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    paramValue = queryStringParams.ContainsKey(key) ? queryStringParams[key] : string.Empty;
                }

                if (!string.IsNullOrWhiteSpace(paramValue))
                {
                    break;
                }
            }

            return paramValue;
        }

        /// <summary>
        /// Adjusts the type by reference based on the key FindToastParam settled on. After the
        /// remap, a pid-only discussion toast opens the photo page through the PostThanks mapping
        /// in DeepLinkUriFromType.
        /// </summary>
        private void RemapTypeBasedOnParam(string toastParamKey, ref ToastTypes toastType)
        {
            switch (toastType)
            {
                case ToastTypes.Discussions:
                    {
                        // remap discussions to post_thanks when only pid is required.
                        if (toastParamKey == "pid")
                        {
                            toastType = ToastTypes.PostThanks;
                        }
                    } break;
            }
        }

        /// <summary>
        /// Lists, per toast type, the query keys that may carry its target id, in order of
        /// preference. Types not listed, including Unknown, get null, which FindToastParam treats
        /// as having no parameter.
        /// </summary>
        private string[] ToastParamKeyByType(ToastTypes toastType)
        {
            switch (toastType)
            {
                case ToastTypes.EventInvitation:
                case ToastTypes.PhotoComment:
                case ToastTypes.PageCreated:
                case ToastTypes.GroupCreated:
                case ToastTypes.shell_event:
                case ToastTypes.shell_page:
                case ToastTypes.shell_album:
                    return new string[]
                    {
                        "id"
                    };

                case ToastTypes.PhotoAdded:
                case ToastTypes.NewGroupMember:
                case ToastTypes.FriendRequests:
                    return new string[]
                    {
                        "uid"
                    };

                case ToastTypes.PostCommentLike:
                case ToastTypes.Discussions:
                case ToastTypes.PostCommentReply:
                case ToastTypes.GroupPost:
                    // post_id is preferred and pid is the fallback, and a pid hit on a Discussions
                    // toast is later remapped to PostThanks.
                    return new string[]
                    {
                        "post_id", "pid"
                    };

                case ToastTypes.PagePokeSuggest:
                    return new string[]
                    {
                        "uid"
                    };

                case ToastTypes.NewMessage:
                case ToastTypes.NewMesageFromNonFB:
                    return new string[]
                    {
                        "unified_tid"
                    };

                case ToastTypes.UntaggedFromPhoto:
                case ToastTypes.ProfilePhotoAdd:
                case ToastTypes.ProfilePhotoUpdate:
                case ToastTypes.PostThanks:
                case ToastTypes.ProfilePhotoThumbnail:
                    return new string[]
                    {
                         "pid"
                    };

                case ToastTypes.PersonTagged:
                case ToastTypes.EventUpdated:
                case ToastTypes.EventReminder:
                case ToastTypes.GroupJoinRequest:
                case ToastTypes.GroupJoinDiscussion:
                case ToastTypes.GroupRequREvent:
                case ToastTypes.GroupJoinNoDiscussion:
                case ToastTypes.GroupRequestDisabled:
                case ToastTypes.GroupAddition:
                    // The "o" key serves several tagging, event and group types.
                    // DeepLinkUriFromType sends these to the photo, event, group or post comments
                    // pages depending on the type.
                    return new string[]
                    {
                        "o"
                    };

                default:
                    return null;
            }
        }


        /// <summary>
        /// Maps a system toast tap to a page. It needs NavigatedFrom to equal "Toast" exactly, a
        /// field value naming a ToastTypes member, and a non-empty param, and otherwise returns the
        /// home page. A produced target gets clearBackStack as in the notification path.
        /// </summary>
        private Uri GetToastDeeplinkUri(Uri tempUri)
        {
            var queryStringParams = tempUri.QueryStringToDictionary();
            var isNotificationsNavigation = queryStringParams.ContainsKey(ToastNavigationKey) && queryStringParams[ToastNavigationKey] == ToastNavigationValue;
            var toastField = queryStringParams.ContainsKey(ToastFieldKey) ? queryStringParams[ToastFieldKey] : string.Empty;
            var toastParam = queryStringParams.ContainsKey(ToastParametersKey) ? queryStringParams[ToastParametersKey] : string.Empty;
            var deeplinkUri = "/Views/Home.xaml";

            ToastTypes toastType = ToastTypes.Unknown;
            if (Enum.IsDefined(typeof (ToastTypes), toastField))
            {
                toastType = (ToastTypes) Enum.Parse(typeof (ToastTypes), toastField, true);
            }

            // A friend request toast may arrive with no param. A placeholder lets it pass the
            // check below, and DeepLinkUriFromType ignores the value, sending it to
            // "/Views/Jewels.xaml?id=1".
            if (toastType == ToastTypes.FriendRequests && string.IsNullOrEmpty(toastParam))
            {
                toastParam = "FromUserId";
            }

            if (isNotificationsNavigation && toastType != ToastTypes.Unknown && !string.IsNullOrEmpty(toastParam))
            {
                string deeplinkUriForToast = string.Empty;
                // The starting value is empty, so a type that DeepLinkUriFromType does not map
                // leaves it empty and the home page is kept.
                deeplinkUriForToast = DeepLinkUriFromType(toastParam, toastType, deeplinkUriForToast);

                if (!string.IsNullOrEmpty(deeplinkUriForToast))
                {
                    if (deeplinkUriForToast.Contains("?"))
                    {
                        deeplinkUriForToast += "&clearBackStack";
                    }
                    else
                    {
                        deeplinkUriForToast += "?clearBackStack";
                    }
                    deeplinkUri = deeplinkUriForToast;
                }
            }

            return new Uri(deeplinkUri, UriKind.Relative);
        }

        /// <summary>
        /// Percent-escapes a value with Uri.EscapeDataString for use inside a built query string.
        /// Null and empty both give an empty string, so callers can embed the result directly.
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Returns the page URI for a toast type with toastParam escaped into it, or the passed
        /// deeplinkUri unchanged when the type has no case here. Types that need an id fall back to
        /// the notifications page when the param is blank, and a few types ignore the param.
        /// </summary>
        private static string DeepLinkUriFromType(string toastParam, ToastTypes toastType, string deeplinkUri)
        {
            switch (toastType)
            {
                case ToastTypes.PageCreated:
                case ToastTypes.shell_page:
                    deeplinkUri = string.Format("/Views/Pages/PageDetail.xaml" + "?id={0}", EncodeQueryValue(toastParam));
                    break;

                case ToastTypes.GroupCreated:
                case ToastTypes.GroupJoinDiscussion:
                case ToastTypes.GroupJoinNoDiscussion:
                    deeplinkUri = string.Format("/Views/Groups/GroupDetail.xaml" + "?id={0}", EncodeQueryValue(toastParam));
                    break;

                case ToastTypes.EventInvitation:
                case ToastTypes.EventUpdated:
                case ToastTypes.EventReminder:
                case ToastTypes.shell_event:
                    deeplinkUri = string.Format("/Views/EventDetail.xaml" + "?id={0}", EncodeQueryValue(toastParam));
                    break;

                case ToastTypes.PhotoComment:
                    // The album page gets the param as AlbumId, plus the current user's id and
                    // checkExists=1.
                    deeplinkUri = string.Format("/Views/Album.xaml" + "?AlbumId={0}&UserId={1}&checkExists=1", EncodeQueryValue(toastParam),
                                                AppAndUserSettings.AppSettings.CurrentUserId);
                    break;

                case ToastTypes.PhotoAdded:
                    // Photo-added toasts ignore the param and open the profile page with no id.
                    deeplinkUri = "/Views/Profile/Profile.xaml";
                    break;

                case ToastTypes.PostCommentLike:
                case ToastTypes.Discussions:
                case ToastTypes.PostCommentReply:
                case ToastTypes.GroupPost:
                case ToastTypes.GroupJoinRequest:
                case ToastTypes.GroupRequREvent:
                case ToastTypes.GroupRequestDisabled:
                case ToastTypes.GroupAddition:
                    if (string.IsNullOrWhiteSpace(toastParam))
                    {
                        deeplinkUri = UnknownProblemSoShowNotifications(deeplinkUri);
                    }
                    else
                    {
                        // The param is used as a post id and opened with the Status feed type of
                        // the current user.
                        deeplinkUri = string.Format("{0}?PostId={1}&FeedType={2}&FeedUserId={3}",
                            "/Views/PostComments.xaml", EncodeQueryValue(toastParam),
                            FeedType.Status, AppAndUserSettings.AppSettings.CurrentUserId);
                    }
                    break;

                case ToastTypes.NewGroupMember:
                case ToastTypes.FriendRequests:
                    // Both types ignore the param and open the jewels page with id=1.
                    deeplinkUri = "/Views/Jewels.xaml?id=1";
                    break;

                case ToastTypes.PagePokeSuggest:
                    if (string.IsNullOrWhiteSpace(toastParam))
                    {
                        deeplinkUri = UnknownProblemSoShowNotifications(deeplinkUri);
                    }
                    else
                    {
                        deeplinkUri = string.Format("{0}?id={1}", "/Views/Profile/Profile.xaml", EncodeQueryValue(toastParam));
                    }
                    break;

                case ToastTypes.NewMessage:
                case ToastTypes.NewMesageFromNonFB:
                    if (string.IsNullOrWhiteSpace(toastParam))
                    {
                        deeplinkUri = UnknownProblemSoShowNotifications(deeplinkUri);
                    }
                    else
                    {
                        // Thread ids are encoded with HttpUtility.UrlEncode here rather than
                        // through EncodeQueryValue.
                        deeplinkUri = string.Format("{0}?ThreadId={1}", "/Views/MessageDetail.xaml",
                                                    HttpUtility.UrlEncode(toastParam));
                    }
                    break;

                case ToastTypes.PersonTagged:
                case ToastTypes.UntaggedFromPhoto:
                case ToastTypes.ProfilePhotoAdd:
                case ToastTypes.ProfilePhotoUpdate:
                case ToastTypes.PostThanks:
                case ToastTypes.ProfilePhotoThumbnail:
                    if (string.IsNullOrWhiteSpace(toastParam))
                    {
                        deeplinkUri = UnknownProblemSoShowNotifications(deeplinkUri);
                    }
                    else if (toastType == ToastTypes.PersonTagged)
                    {
                        deeplinkUri = string.Format("/Views/Photo.xaml" + "?PhotoId={0}", EncodeQueryValue(toastParam));
                    }
                    else
                    {
                        deeplinkUri = string.Format("/Views/Photo.xaml" + "?PhotoId={0}&UserId={1}&source=toast", EncodeQueryValue(toastParam),
                            AppAndUserSettings.AppSettings.CurrentUserId);
                    }
                    break;
            }

            return deeplinkUri;
        }

        /// <summary>
        /// Ignores its argument, writes a log entry and returns the notifications page URI with a
        /// refresh flag.
        /// </summary>
        private static string UnknownProblemSoShowNotifications(string deeplinkUri)
        {
            Log.Write("Notification received but was missing param information, likely cause is >256 characters in source");
            //some toasts may have truncated contents due to the 250 (256) character limit in toasts.
            //show the notifications page instead
            return "/Views/Jewels.xaml?id=3&isRefresh=true";
        }

        /// <summary>
        /// Gets the query-string string value from the uri, or string.Empty if none.
        /// </summary>
        /// <param name="uri">The uri. e.g. /Views/profile/profile.xaml?id=1&amp;name=five&amp;</param>
        private static string GetQueryStringFromUri(string uri)
        {
            // Substring keeps the '?' itself, which Replace then removes, so "/Views/x.xaml?id=1"
            // gives "id=1".
            int queryStringIndex = uri.LastIndexOf('?');
            if (queryStringIndex == -1)
            {
                return string.Empty;
            }

            string queryString = uri.Substring(queryStringIndex, uri.Length - queryStringIndex);
            return queryString.Replace("?", string.Empty);
        }


        // Determines whether navigation is going to login page.
        private bool IsGoingToLoginPage(string uri)
        {
            // Uses an ordinal, case-insensitive prefix match on the login page's component path.
            // MapUri returns matching URIs unchanged without checking any other rule.
            return uri.StartsWith("/Facebook.Common.UI;component/Views/Login.xaml", StringComparison.OrdinalIgnoreCase);
        }

        // Determines whether navigation being routed is based on a special URI (e.g. lockscreen, OS photo picker
        public static bool IsSchemeNavigation(string uri)
        {
            // The URI is lowercased and URL-decoded before the substring test, so an encoded
            // marker can still match.
            var schemeUri = HttpUtility.UrlDecode(uri.ToLower());
            foreach (string item in SchemeUris)
            {
                if (schemeUri.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        // Determines whether navigation is being called from a toast tap.
        public static bool IsToastNavigation(string uri)
        {
            // Matches "navigatedfrom=toast" anywhere in the lowercased URI, whatever the case of
            // the original parameter.
            return uri.ToLower().Contains(ToastNavigation);
        }

        // Determines whether navigation is being called from a secondary tile tap.
        public static bool IsSecondaryTileNavigation(string uri)
        {
            uri = uri.ToLower();
            // Both shell toast types and tile launches carrying "=FromTile" count, compared in
            // lower case.
            return uri.Contains("type=shell_") || uri.Contains("=fromtile");
        }

        public static bool IsManagePeopleExtension(string requestedUri)
        {
            // The test ignores case because the URI is lowercased first.
            return requestedUri.ToLower().Contains(PeopleExtension);
        }

        private bool IsShareTarget(string requestedUri)
        {
            // Requires an exact, case-sensitive match on "/Views/Home.xaml" with no query string,
            // so a home navigation with parameters is not treated as a share.
            return ShareTargetActivatedEventArgs != null && requestedUri == "/Views/Home.xaml";
        }

        private bool IsAppointmentDetail(string requestedUri)
        {
            // All four conditions must hold, and the null test comes first so the RoamingId reads
            // never run on a null arguments object.
            return AppointmentsProviderShowAppointmentDetailsActivatedEventArgs != null && !String.IsNullOrWhiteSpace(AppointmentsProviderShowAppointmentDetailsActivatedEventArgs.RoamingId) && AppointmentsProviderShowAppointmentDetailsActivatedEventArgs.RoamingId.ToString().Contains("event:") && requestedUri == "/Views/Home.xaml";
        }

        private bool IsHandleErrorForPeopleExtension(string requestedUri)
        {
            return requestedUri.ToLower().Contains(PeopleExtensionHandleError);
        }

        private bool IsProfile(string requestedUri)
        {
            // Same test as IsAppointmentDetail, but with the "user:" prefix.
            return AppointmentsProviderShowAppointmentDetailsActivatedEventArgs != null && !String.IsNullOrWhiteSpace(AppointmentsProviderShowAppointmentDetailsActivatedEventArgs.RoamingId) && AppointmentsProviderShowAppointmentDetailsActivatedEventArgs.RoamingId.ToString().Contains("user:") && requestedUri == "/Views/Home.xaml";
        }

        private string GetId(string args)
        {
            // Splits on ':' and returns the second piece, so "event:123" gives "123", and any
            // further colon-separated pieces are dropped.
            string[] splitArgs = args.Split(new []{':'});
            string id = string.Empty;
            if (splitArgs.Any())
            {
                id = splitArgs[1];
            }
            return id;
        }
    }
}
