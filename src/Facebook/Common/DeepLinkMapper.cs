/*
 * Builds the app's own "fb:" deep links: static prefixes derived from DeepLinkScheme names, and
 * methods that format a path and query from the given ids. Arguments are inserted verbatim by
 * string.Format, with null becoming an empty string; no escaping is applied here.
 */
using Facebook.Models;
using System;

namespace Facebook.Common
{
    public class DeepLinkMapper
    {
        public const string SchemeName = "fb:";
        /// <summary>
        /// Each prefix is SchemeName plus the lowercased enum member name, so SpecificPost gives
        /// "fb:specificpost". The builder methods write their paths as literals, so renaming a
        /// member changes the prefix but not the links.
        /// </summary>
        public static readonly string CommentsLikesScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.CommentsLikes.ToString().ToLower();
        public static readonly string PostScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.SpecificPost.ToString().ToLower();
        public static readonly string StatusScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.SpecificStatus.ToString().ToLower();
        public static readonly string EventsScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.Events.ToString().ToLower();
        public static readonly string GroupsScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.Groups.ToString().ToLower();
        /// <summary>
        /// Uses the literal "post" rather than an enum name, matching GetNewPostDeepLink.
        /// </summary>
        public static readonly string NewPostScheme = DeepLinkMapper.SchemeName + "post";
        public static readonly string PhotoScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.Photo.ToString().ToLower();
        public static readonly string PagesScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.Pages.ToString().ToLower();
        public static readonly string UserProfileScheme = DeepLinkMapper.SchemeName + DeepLinkScheme.Profile.ToString().ToLower();
        /// <summary>
        /// Has no "fb:" prefix: it is the lowercased enum name alone.
        /// </summary>
        public static readonly string PhotoIdScheme = DeepLinkScheme.ViewOnlineMedia.ToString().ToLower();

        // Format: fb:commentslikes?id={postId}&userid={userId}&feedtype={feedType}&showcomments={comments}&GraphPhotoId=
        public static string GetCommentsLikesDeepLink(string postId, string userId, FeedType feedType, bool comments)
        {
            // feedType is written as its enum member name and comments as "True" or "False", and
            // GraphPhotoId is always left empty. For example, ("12", "34", feed type X, true)
            // gives "fb:commentslikes?id=12&userid=34&feedtype=X&showcomments=True&GraphPhotoId=".
            return string.Format("{0}commentslikes?id={1}&userid={2}&feedtype={3}&showcomments={4}&GraphPhotoId={5}", 
                                                                    SchemeName,
                                                                    postId,
                                                                    userId,
                                                                    feedType,
                                                                    comments,
                                                                    string.Empty);
        }

        // Format: fb:photo?id={photoId}&url={source}
        public static Uri GetPhotoDeepLink(string photoId, string source)
        {
            string uri = string.Format("{0}photo?id={1}&url={2}", SchemeName, photoId, source);
            // The only builder that returns a Uri. The string parses as an absolute URI with
            // scheme "fb"; a string that cannot be parsed makes the constructor throw
            // UriFormatException.
            return new Uri(uri);
        }

        // Format: fb:specificpost?id={postId}
        public static string GetSpecificPostDeepLink(string postId)
        {
            return string.Format("{0}specificpost?id={1}", SchemeName, postId);
        }

        /// <summary>
        /// Returns the deeplink to create a new post on 
        /// </summary>
        /// <param name="text">Default text to include in the post</param>
        public static string GetNewPostDeepLink(string text = null)
        {
            // With the default null text, the result is "fb:post?text=".
            return string.Format("{0}post?text={1}", SchemeName, text);
        }

        // Format: fb:profile?id={userId}
        public static string GetUserProfileDeepLink(string userId)
        {
            return string.Format("{0}profile?id={1}", SchemeName, userId);
        }

        // Format: fb:groups?id={groupId}
        public static string GetGroupDeepLink(string groupId)
        {
            return string.Format("{0}groups?id={1}", SchemeName, groupId);
        }

        // Format: fb:events?id={eventId}
        public static string GetEventDeepLink(string eventId)
        {
            return string.Format("{0}events?id={1}", SchemeName, eventId);
        }

        // Format: fb:pages?id={pageId}
        public static string GetPageDeepLink(string pageId)
        {
            return string.Format("{0}pages?id={1}", SchemeName, pageId);
        }

        // Format: fb:action=check_in?IsCheckinmode=true
        public static string GetCheckInDeepLink()
        {
            return "fb:action=check_in?IsCheckinmode=true";
        }
    }
}
