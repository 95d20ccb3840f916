/*
 * Builds FQL query text. Each public method turns ids, limits and flags into either a single
 * SELECT string or a list of FqlMultiQueryInfo entries. Within such a list, one query reads
 * another entry's result by writing '#' before that entry's Key, so Keys and '#' references must
 * match exactly and sit in the same list. Private helpers supply the repeated pieces: profile-name
 * lookups, place and image lookups, thread participant lookups, created/updated date clauses and
 * string escaping. Caller strings that go inside single quotes are passed through EscapeFqlString
 * first. Ids placed bare are inserted exactly as given, so they must already be plain ids or FQL
 * expressions such as me().
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Text;
using Facebook.Api;
using Facebook.Data.Api.Responses;
using Facebook.Models;
using Facebook.Models.Messaging;
using Facebook.Utils;

namespace Facebook.Helpers
{
    using Notification = Facebook.Models.Notification;
    /// <summary>
    /// The class holds no state beyond its constant column lists. Every method builds fresh strings
    /// and lists, so the methods can be called in any order.
    /// </summary>
    public static class FqlQueries
    {
		#region Default FQL Queries/Subqueries

		/// <summary>
		/// Names the privacy_setting row that GetDefaultPrivacySettings reads. It is a fixed
		/// literal, so it is quoted without escaping.
		/// </summary>
		private const string DefaultStreamPrivacyName = "composer_sticky";
		/// <summary>
		/// Column list shared by the album queries in GetPhotosByPhotoId, GetPhotosInternal,
		/// GetPhotosForUser, GetAlbums and GetAlbumByType. aid, owner, object_id and cover_pid must
		/// stay in it, because the later '#Album' subqueries select those columns.
		/// </summary>
		private const string AlbumFieldList = "aid,owner,name,created,modified,description,location,size,link,type,object_id,cover_pid,can_upload,visible,photo_count";
		/// <summary>
		/// Thread columns used by every unified_thread list query here. participants and
		/// object_participants must stay, since GetThreadSubqueries reads them from '#Threads'.
		/// </summary>
		private const string UnifiedThreadFieldList = "thread_id, title, can_reply, is_subscribed, unread, archived, num_unread, subject, snippet, senders, participants, object_participants, single_recipient, timestamp, link, admin_snippet";
		/// <summary>
		/// Message columns used by the three GetUnifiedThreadEvents methods for their "Messages"
		/// entry.
		/// </summary>
		private const string UnifiedMessageFieldList = "message_id, thread_id, subject, body, unread, recipients, sender, timestamp, object_sender, shares, share_map, attachments, attachment_map";
		/// <summary>
		/// Thread-action columns used by the three GetUnifiedThreadEvents methods for their
		/// "ThreadActions" entry.
		/// </summary>
		private const string UnifiedThreadActionFieldList = "thread_id, type, actor, users, timestamp";

		/// <summary>
		/// Full stream column list. actor_id, target_id, tagged_ids, place and attachment must
		/// remain, because the name, place and image subqueries built on '#Feed' and '#MostRecent'
		/// select those columns.
		/// </summary>
		private const string StreamFieldList = "post_id, actor_id, parent_post_id,description, target_id, app_id, message, attachment, app_data, attribution, likes, comments, created_time, tagged_ids, updated_time, privacy, place, with_tags, message_tags, description_tags, type, permalink, share_info";
		/// <summary>
		/// Reduced list chosen when isSocialExtensibility is true. It drops parent_post_id, app_id,
		/// app_data, attribution and share_info, and asks only for likes.count and comments.count.
		/// It keeps every column the follow-up subqueries read.
		/// </summary>
		private const string SocialExtensibilityStreamFieldList = "post_id, actor_id, description, target_id, message, attachment, likes.count, comments.count, created_time, tagged_ids, updated_time, privacy, place, with_tags, message_tags, description_tags, type, permalink";

		#endregion


        /// <summary>
        /// Builds the six-entry batch for paging through a feed. feedType picks the source of the
        /// main query, and GetCreatedDateCondition(lastPostDateTime, latestPosts, rowLimit) appends
        /// the paging comparison, ORDER BY and LIMIT, so none of those is written in the format
        /// strings. Five follow-up lookups then read actor, target, tagged, place and attachment
        /// data out of that result.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetFeed(FeedType feedType, string sourceId, int rowLimit, string lastPostDateTime = "", bool latestPosts = false, bool isSocialExtensibility = false)
        {
            string feedQuery;
            switch (feedType)
            {
                // In this branch sourceId is used as a friend-list flid, not a user id. "source_id
                // = actor_id" keeps only posts that list members made on their own walls.
                case FeedType.UserGroupsNewsFeed:
                    feedQuery = string.Format(
                                  "SELECT {0} FROM stream WHERE source_id in (SELECT uid FROM friendlist_member WHERE flid={1}) and source_id = actor_id {2}",
                                  isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList,
                                  sourceId,
                                  GetCreatedDateCondition(lastPostDateTime, latestPosts, rowLimit));
                    break;

                // HomeNews and Other share the newsfeed filter of the user given in sourceId, and
                // hidden posts are excluded.
                case FeedType.HomeNews:
                case FeedType.Other:
                    feedQuery = string.Format(
                                "SELECT {0} FROM stream WHERE filter_key in (SELECT filter_key FROM stream_filter WHERE uid = {1} and type = 'newsfeed') AND is_hidden = 0 {2}",
                                isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList,
                                sourceId,
                                GetCreatedDateCondition(lastPostDateTime, latestPosts, rowLimit));
                    break;

                // Every remaining feed type reads the stream whose source is sourceId directly,
                // again without hidden posts.
                default :
                    feedQuery = string.Format(
                                "SELECT {0} FROM stream WHERE source_id = {1} AND is_hidden = 0 {2}",
                                isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList,
                                sourceId,
                                GetCreatedDateCondition(lastPostDateTime, latestPosts, rowLimit));
                    break;
            }
            // These three lookups read actor_id, target_id and tagged_ids from '#Feed'. They only
            // resolve while the main entry keeps the Key "Feed".
            var userNamesQuery = GetUserNameSubquery("actor_id", "#Feed");
            var targetUserNamesQuery = GetUserNameSubquery("target_id", "#Feed");
            var taggedUsersNamesQuery = GetUserNameSubquery("tagged_ids", "#Feed");

            // Places tagged on the posts and the photo_src rows for their attachments, both read
            // from '#Feed'.
            var placeQuery = GetPlace("place", "#Feed");
            var imageQuery = GetImages("#Feed");

            var queryInfos = new List<FqlMultiQueryInfo>();
            // The Key strings are what the '#' references name. Renaming "Feed" means changing
            // every "#Feed" passed above.
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Feed", Query = feedQuery, Type = typeof(List<Post>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserNames", Query = userNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TargetNames", Query = targetUserNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TaggedUsers", Query = taggedUsersNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Place", Query = placeQuery, Type = typeof(List<Place>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Images", Query = imageQuery, Type = typeof(List<PhotoSource>) });
            return queryInfos;
        }

        /// <summary>
        /// Returns a single post_id query over the same sources as the second GetFeed overload. It
        /// is bounded by GetCreatedDateCondition(startTime, endTime) and LIMIT rowLimit, with no
        /// ordering and no follow-up subqueries. A non-empty result shows that posts exist in that
        /// window. ProfileFeed, UserPrivatePosts and SelfFeed have no case here, so they fall into
        /// the newsfeed default.
        /// </summary>
        public static string CheckItemsExistInFeedGroup(FeedType feedType, string userId, int rowLimit, string startTime, string endTime, PostFilter postFilter)
        {
            string existQuery;
            switch (feedType)
            {
                case FeedType.UserWall:
                    // The format slots are out of order: {1} is rowLimit and {2} is the date
                    // condition placed before LIMIT. Example: userId 5, rowLimit 10, startTime 100
                    // and empty endTime give "SELECT post_id FROM stream WHERE source_id = 5 AND
                    // is_published = 1 AND is_hidden = 0 AND created_time >= 100 LIMIT 10".
                    existQuery = string.Format("SELECT post_id FROM stream WHERE source_id = {0} AND is_published = 1 AND is_hidden = 0 {2} LIMIT {1}", userId, rowLimit, GetCreatedDateCondition(startTime, endTime));
                    break;

                case FeedType.Timeline:
                case FeedType.WriteWall:
                    // postFilter only matters for Timeline and WriteWall. Posts and WallPosts
                    // exclude rows whose actor is the wall owner, Wall compares actor_id against
                    // the owner, and any other filter leaves the actor unrestricted.
                    switch (postFilter)
                    {
                        case PostFilter.Posts:
                        case PostFilter.WallPosts:
                            // userId fills both {0} and {3}, so the same id is both the wall
                            // source and the actor being compared.
                            existQuery = string.Format("SELECT post_id FROM stream WHERE source_id = {0} AND actor_id != {3} AND is_published = 1 AND is_hidden = 0 {2}  LIMIT {1}", userId, rowLimit, GetCreatedDateCondition(startTime, endTime), userId);
                            break;

                        case PostFilter.Wall:
                            existQuery = string.Format("SELECT post_id FROM stream WHERE source_id = {0} AND actor_id == {3} AND is_published = 1 AND is_hidden = 0 {2}  LIMIT {1}", userId, rowLimit, GetCreatedDateCondition(startTime, endTime), userId);
                            break;

                        default:
                            existQuery = string.Format("SELECT post_id FROM stream WHERE source_id = {0} AND is_published = 1 AND is_hidden = 0 {2} LIMIT {1}", userId, rowLimit, GetCreatedDateCondition(startTime, endTime));
                            break;
                    }
                    break;

                // All other feed types, including UserWall's neighbours that this switch does not
                // list, use the user's newsfeed filter.
                default:
                    existQuery = string.Format(
                             "SELECT post_id FROM stream WHERE filter_key in (SELECT filter_key FROM stream_filter WHERE uid = {0} and type = 'newsfeed') AND is_hidden = 0 {2} LIMIT {1}",
                             userId,
                             rowLimit,
                             GetCreatedDateCondition(startTime, endTime));
                    break;
            }
            return existQuery;
        }

        /// <summary>
        /// Builds the seven-entry batch for a time window. The main query follows feedType and
        /// postFilter, and GetCreatedDateCondition(startTime, endTime) adds the created_time
        /// bounds. Every branch except the newsfeed default puts ORDER BY created_time DESC before
        /// LIMIT rowLimit. Besides the six entries of the first overload, it adds a "UserProfile"
        /// entry for userId.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetFeed(FeedType feedType, string userId, int rowLimit, string startTime, string endTime, PostFilter postFilter, string lastRequestedDateTime, bool isSocialExtensibility)
        {
            string feedQuery;
            switch (feedType)
            {
                case FeedType.UserWall:
                    feedQuery = string.Format("SELECT {0} FROM stream WHERE source_id = {1} AND is_published = 1 AND is_hidden = 0 {3} ORDER BY created_time DESC LIMIT {2}", isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList, userId, rowLimit, GetCreatedDateCondition(startTime, endTime));
                    break;

                // Timeline, ProfileFeed and WriteWall apply the same postFilter split as
                // CheckItemsExistInFeedGroup, with newest-first ordering added.
                case FeedType.Timeline:
                case FeedType.ProfileFeed:
                case FeedType.WriteWall:
                    switch (postFilter)
                    {
                        case PostFilter.Posts:
                        case PostFilter.WallPosts:
                            feedQuery = string.Format("SELECT {0} FROM stream WHERE source_id = {1} AND actor_id != {4} AND is_published = 1 AND is_hidden = 0 {3} ORDER BY created_time DESC LIMIT {2}", isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList, userId, rowLimit, GetCreatedDateCondition(startTime, endTime), userId);
                            break;

                        case PostFilter.Wall:
                            feedQuery = string.Format("SELECT {0} FROM stream WHERE source_id = {1} AND actor_id == {4} AND is_published = 1 AND is_hidden = 0 {3} ORDER BY created_time DESC LIMIT {2}", isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList, userId, rowLimit, GetCreatedDateCondition(startTime, endTime), userId);
                            break;

                        default:
                            feedQuery = string.Format("SELECT {0} FROM stream WHERE source_id = {1} AND is_published = 1 AND is_hidden = 0 {3} ORDER BY created_time DESC LIMIT {2}", isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList, userId, rowLimit, GetCreatedDateCondition(startTime, endTime));
                            break;
                    }
                    break;

				// UserPrivatePosts and SelfFeed require userId as both source and actor; {1}
				// appears twice, so one argument fills both. A bare "message" term is added after
				// the date condition.
				case FeedType.UserPrivatePosts:
				case FeedType.SelfFeed:
					feedQuery = string.Format("SELECT {0} FROM stream WHERE source_id = {1} AND actor_id = {1} AND is_published = 1 AND is_hidden = 0 {3} AND message ORDER BY created_time DESC LIMIT {2}", isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList, userId, rowLimit, GetCreatedDateCondition(startTime, endTime));
					break;

                // Newsfeed default: unlike the branches above there is no ORDER BY here, only the
                // LIMIT.
                default:
                    feedQuery = string.Format(
                                "SELECT {0} FROM stream WHERE filter_key in (SELECT filter_key FROM stream_filter WHERE uid = {1} and type = 'newsfeed') AND is_hidden = 0 {3} LIMIT {2}",
                                isSocialExtensibility ? SocialExtensibilityStreamFieldList : StreamFieldList,
                                userId,
                                rowLimit,
                                GetCreatedDateCondition(startTime, endTime));
                    break;
            }

            var userNamesQuery = GetUserNameSubquery("actor_id", "#Feed");
            var targetUserNamesQuery = GetUserNameSubquery("target_id", "#Feed");
            var taggedUsersNamesQuery = GetUserNameSubquery("tagged_ids", "#Feed");

            var placeQuery = GetPlace("place", "#Feed");
            var imageQuery = GetImages("#Feed");
            // When lastRequestedDateTime is set, this entry returns a row only if the user's
            // profile_update_time is later than that value. An empty "UserProfile" result
            // therefore means no profile update after that time.
            var userProfileQuery = GetUserProfileSubquery(userId, "#Feed", lastRequestedDateTime);

            var queryInfos = new List<FqlMultiQueryInfo>();
            // Same Keys as the first overload plus "UserProfile". Its query reads the user table
            // directly rather than a '#' result.
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Feed", Query = feedQuery, Type = typeof(List<Post>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserNames", Query = userNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TargetNames", Query = targetUserNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TaggedUsers", Query = taggedUsersNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Place", Query = placeQuery, Type = typeof(List<Place>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Images", Query = imageQuery, Type = typeof(List<PhotoSource>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserProfile", Query = userProfileQuery, Type = typeof(List<User>) });
            return queryInfos;
        }

        /// <summary>
        /// Selects an album by its owner and graph object id, then returns the album, photo and
        /// owner-name batch from GetPhotosInternal. graphAlbumId is quoted and escaped; userId is
        /// inserted bare.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotosByAlbumGraphId(string userId, string graphAlbumId)
        {
            var albumClause = string.Format("owner = {0} AND object_id = '{1}'", userId, EscapeFqlString(graphAlbumId));
            return GetPhotosInternal(albumClause);
        }

        /// <summary>
        /// Given a photo's object id, loads the album that holds it, plus up to 1000 photos that
        /// are either that photo or in that album. The album owner is looked up in both the user
        /// and the page table, since the owner id may belong to either. photoId is inserted
        /// unquoted.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotosByPhotoId(string photoId)
        {
            var albumsQuery = string.Format(
                "SELECT {0} FROM album WHERE aid in (SELECT aid FROM photo WHERE object_id = {1})",
                AlbumFieldList,
                photoId);

            // The OR keeps the photo itself in the result even when the '#Album' lookup returns no
            // album.
            var photosQuery = string.Format("SELECT pid,aid,owner,src_small,src,src_big,src_big_height,src_big_width,link,caption,caption_tags,created,modified,object_id FROM photo WHERE object_id = {0} OR aid in (SELECT aid from #Album) LIMIT 1000", photoId);
            var usernamesQuery = "SELECT uid, name FROM user WHERE uid in (SELECT owner FROM #Album)";
            var pagenamesQuery = "SELECT page_id, name FROM page WHERE page_id in (SELECT owner FROM #Album)";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Album", Query = albumsQuery, Type = typeof(List<Album>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Photos", Query = photosQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserOwner", Query = usernamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PageOwner", Query = pagenamesQuery, Type = typeof(List<Page>) });

            return queryInfos;
        }

        /// <summary>
        /// Finds the album through a photo whose link equals the given one, restricted to albums
        /// owned by ownerId, then reuses GetPhotosInternal. The link is escaped before it is
        /// quoted.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotosByPhotoLink(string ownerId, string link)
        {
            var albumClause = string.Format("aid in (SELECT aid FROM photo WHERE link = '{0}' and aid IN (SELECT aid FROM album WHERE owner = {1}))", EscapeFqlString(link), ownerId);
            return GetPhotosInternal(albumClause);
        }

        /// <summary>
        /// Returns the src_big urls of up to 500 photos from the given albums, most recently
        /// modified first. The album ids become a quoted, escaped IN list: ["7", "9"] gives "aid IN
        /// ('7', '9')", and an empty list gives "aid IN ()".
        /// </summary>
        public static string GetPhotoUris(IList<string> albumIds)
        {
            var albumIdsInCondition = GetCommaSeperatedInCondition(albumIds);
            // The 300 and 450 format arguments become the minimum src_big_width and
            // src_big_height.
            var photoUrisQuery = string.Format("SELECT src_big FROM photo WHERE aid IN ({0}) AND (src_big_width >= {1}) AND (src_big_height >= {2}) ORDER BY modified DESC LIMIT 500", albumIdsInCondition, 300, 450);
            return photoUrisQuery;
        }

        /// <summary>
        /// Uses the same size floor as GetPhotoUris, but for photos tagged with objectid, capped at
        /// maxCount (500 by default).
        /// </summary>
        public static string GetPhotoUrisOfX(string objectid, int maxCount=500)
        {
            var query = string.Format("SELECT src_big FROM photo WHERE (src_big_width >= {1}) AND (src_big_height >= {2}) AND pid in (SELECT pid from photo_tag WHERE subject = {0}) ORDER BY modified DESC LIMIT {3}", objectid, 300, 450, maxCount);
            return query;
        }

        /// <summary>
        /// Returns full photo rows for every photo tagged with objectid, newest modification first,
        /// with no limit. GetPhotoCollage reuses this query as "PhotosOfMe".
        /// </summary>
        public static string GetPhotosOfX(string objectid)
        {
            var query = string.Format("SELECT pid,aid,owner,src,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,created,modified,object_id FROM photo WHERE pid in (SELECT pid from photo_tag WHERE subject = {0}) ORDER BY modified DESC", objectid);
            return query;
        }

        /// <summary>
        /// Batch of the current user's non-hidden notifications, newest update first, plus the
        /// sender profiles read from '#Notifications' by sender_id.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetNotifications()
        {
            var notificationQuery = "SELECT notification_id, sender_id, created_time, updated_time, app_id, title_text, body_text, title_html, body_html, href, is_unread, object_id, object_type, icon_url FROM notification WHERE recipient_id = me() and is_hidden = 0 ORDER BY updated_time DESC";
            var senderQuery = GetUserNameSubquery("sender_id", "#Notifications");

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Notifications", Query = notificationQuery, Type = typeof(List<Notification>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Sender", Query = senderQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Builds the collage batch. It loads the 8 most recently modified albums owned by friends
        /// of currentUserId (skipping any named 'Profile Pictures'), their cover photos and owner
        /// names. It also loads every photo tagged with currentUserId and the tag coordinates in
        /// those photos.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotoCollage(string currentUserId)
        {
            var albumQuery = string.Format("SELECT aid, object_id, cover_pid, owner, name, created, modified, description, location, link, size, visible FROM album WHERE owner IN (SELECT uid2 FROM friend WHERE uid1={0}) AND name != 'Profile Pictures' ORDER BY modified DESC LIMIT 8", currentUserId);
            var photoQuery = "SELECT pid, aid, owner, src, src_big, src_small, link, caption, caption_tags, created FROM photo where pid in (select cover_pid from #Albums) ORDER BY modified DESC";
            var nameQuery = "SELECT  name, uid FROM user where uid in (select owner from #Albums)";
            var photoOfMeQuery = GetPhotosOfX(currentUserId);
            // The coordinates are filtered by me(), not by currentUserId, so they line up with
            // "PhotosOfMe" only when currentUserId is the logged-in user.
            var photoTagsOfMeQuery = "SELECT pid, xcoord, ycoord from photo_tag where pid in (select pid from #PhotosOfMe) and subject = me()";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Albums", Query = albumQuery, Type = typeof(List<Album>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Photos", Query = photoQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "People", Query = nameQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PhotosOfMe", Query = photoOfMeQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TagCoOrds", Query = photoTagsOfMeQuery, Type = typeof(List<UserTaggedPhoto>) });

            return queryInfos;
        }

        /// <summary>
        /// Loads a photo's discussion: up to 100 comments oldest first and their authors, the users
        /// who liked the photo, and the tags placed in it. It also loads likes on each comment
        /// (matched through post_fbid) and the users behind those likes. photoId is quoted and
        /// escaped in the comment query but inserted bare in the like and tag queries.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotoInfo(string photoId)
        {
            string query1 = string.Format("SELECT object_id,fromid,time,text,id,post_fbid,can_like, text_tags, user_likes FROM comment WHERE object_id = '{0}' ORDER BY time LIMIT 100", EscapeFqlString(photoId));
            string query2 = GetUserNameSubquery("fromid", "#Comments");
            string query3 = string.Format("SELECT uid, name, pic_square FROM user WHERE uid IN (SELECT user_id FROM like WHERE object_id = {0} )", photoId);
            string query4 = string.Format("SELECT subject, text, xcoord, ycoord FROM photo_tag WHERE pid in (SELECT pid FROM photo WHERE object_id = {0})", photoId);

            // string.Format with no arguments just returns the text. The query reads post_fbid
            // from '#Comments', so it depends on the "Comments" Key.
            string query5 = string.Format("SELECT object_id,post_id,user_id,object_type FROM like WHERE object_id IN (SELECT post_fbid from #Comments)");
            string query6 = GetUserNameSubquery("user_id", "#CommentLikes");

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Comments", Query = query1, Type = typeof(List<Comment>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserNames", Query = query2, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Likes", Query = query3, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Tags", Query = query4, Type = typeof(List<Tag>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "CommentLikes", Query = query5, Type = typeof(List<Like>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "CommentLikeUsers", Query = query6, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// The same like lookup as the "Likes" entry of GetPhotoInfo, as a standalone query for any
        /// object id.
        /// </summary>
        public static string GetLikedUsers(string objectId)
        {
            return string.Format("SELECT uid, name, pic_square FROM user WHERE uid IN (SELECT user_id FROM like WHERE object_id = {0} )", objectId);
        }

        /// <summary>
        /// Loads one post by its escaped post_id under the Key "MostRecent". The actor, image,
        /// place and tagged-user lookups all read that Key, so it must stay as is for their
        /// references to resolve.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPost(string postId)
        {
            var postQuery = string.Format("SELECT {0} FROM stream WHERE post_id = '{1}'",StreamFieldList, EscapeFqlString(postId));
            var userNamesQuery = GetUserNameSubquery("actor_id", "#MostRecent");
            var imageQuery = GetImages("#MostRecent");
            var placesQuery = GetPlace("place", "#MostRecent");
            var taggedUsersNamesQuery = GetUserNameSubquery("tagged_ids", "#MostRecent");

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "MostRecent", Query = postQuery, Type = typeof(List<Post>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserNames", Query = userNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Images", Query = imageQuery, Type = typeof(List<PhotoSource>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Places", Query = placesQuery, Type = typeof(List<Place>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TaggedUsers", Query = taggedUsersNamesQuery, Type = typeof(List<User>) });
            return queryInfos;
        }

        /// <summary>
        /// graphPhotoId picks the like-table column. When it is null or empty, likes are matched on
        /// post_id with postId; otherwise on object_id with graphPhotoId. Example: postId "1_2" and
        /// graphPhotoId "" give "WHERE post_id = '1_2' LIMIT 100".
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPostLikes(string postId, string graphPhotoId, bool loadPost)
        {
            var columnKey = string.IsNullOrEmpty(graphPhotoId) ? "post_id" : "object_id";
            var keyValue = string.IsNullOrEmpty(graphPhotoId) ? postId : graphPhotoId;
            var likesQuery = string.Format("SELECT object_id,post_id,user_id,object_type FROM like WHERE {0} = '{1}' LIMIT 100", columnKey, EscapeFqlString(keyValue));
            var usersQuery = "SELECT id, name, pic_square, type, pic_big from profile where id in (SELECT user_id from #Likes)";
            var queryInfos = new List<FqlMultiQueryInfo>();
            // With loadPost, the post's own queries are added first and the user lookup gains an
            // OR over the post's tagged_ids. That OR reads '#MostRecent', which only exists when
            // this branch adds it.
            if (loadPost)
            {
                queryInfos.AddRange(GetLoadPostQueries(postId));
                usersQuery += " OR id in (SELECT tagged_ids from #MostRecent)";
            }
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Likes", Query = likesQuery, Type = typeof(List<Like>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Users", Query = usersQuery, Type = typeof(List<User>) });
            return queryInfos;
        }

        /// <summary>
        /// Loads up to 100 comments on the escaped postId, newest first. It adds the likes on those
        /// comments, the comment attachments' images, and one combined profile lookup covering
        /// comment authors and likers.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPostComments(string postId, string graphPhotoId, bool loadPost)
        {
            var commentsQuery = string.Format("SELECT object_id,fromid,time,text,id,post_fbid,can_like, text_tags, user_likes,likes, attachment FROM comment WHERE post_id = '{0}' ORDER BY time DESC LIMIT 100", EscapeFqlString(postId));
            var commentLikesQuery = string.Format("SELECT object_id,post_id,user_id,object_type FROM like WHERE object_id IN (SELECT post_fbid from #Comments)");
            var usersQuery = "SELECT id, name, pic_square, type, pic_big from profile where id in (SELECT fromid from #Comments) OR id in (SELECT user_id from #CommentLikes)";
            // Images for comment attachments are read from '#Comments', the same way GetImages
            // serves posts from '#Feed'.
            var commentImageQuery = GetImages("#Comments");
            
            var queryInfos = new List<FqlMultiQueryInfo>();
            // loadPost adds the post queries and widens the profile lookup to the post's tagged,
            // actor and target ids. Each added OR reads '#MostRecent', which exists only in this
            // branch.
            if (loadPost)
            {
                queryInfos.AddRange(GetLoadPostQueries(postId));
                usersQuery += " OR id in (SELECT tagged_ids from #MostRecent) OR id in (SELECT actor_id from #MostRecent)  OR id in (SELECT target_id from #MostRecent) ";
            }
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Comments", Query = commentsQuery, Type = typeof(List<Comment>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "CommentLikes", Query = commentLikesQuery, Type = typeof(List<Like>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Users", Query = usersQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo {Key = "CommentImages", Query = commentImageQuery, Type = typeof(List<PhotoSource>)});

            return queryInfos;
        }

        /// <summary>
        /// First page of threads in the given folder. The tag comes from
        /// GetFolderTagFromMessagingFolder, archived threads are excluded and 15 rows are
        /// requested. The participant lookups that read '#Threads' follow.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnifiedThreadNowList(MessagingFolder folder)
        {
            #region Convert to FQL Query

            var threadQuery = string.Format("SELECT {0} FROM unified_thread WHERE has_tags('{1}') AND archived = 0 LIMIT {2}", UnifiedThreadFieldList, GetFolderTagFromMessagingFolder(folder), 15);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = threadQuery, Type = typeof(List<UnifiedThread>) });
            queryInfos.AddRange(GetThreadSubqueries());

            #endregion
            return queryInfos;
        }

        /// <summary>
        /// Returns thread ids and snippets of threads whose single recipient is userId; userId is
        /// inserted unquoted.
        /// </summary>
        public static string GetThread(string userId)
        {
            return string.Format("SELECT thread_id, snippet FROM unified_thread WHERE single_recipient = {0}", userId);
        }

        /// <summary>
        /// Same shape as GetUnifiedThreadNowList, but for threads with a timestamp strictly later
        /// than the given value, 20 rows. Slot {3} is the timestamp and {2} the limit. For example,
        /// Inbox with "500" gives "has_tags('inbox') AND archived = 0  AND timestamp &gt; 500 LIMIT
        /// 20".
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnifiedThreadNewerThanList(MessagingFolder folder, string newerThanThisTimestamp)
        {
            #region Convert to FQL Query

            var threadQuery = string.Format("SELECT {0} FROM unified_thread WHERE has_tags('{1}') AND archived = 0  AND timestamp > {3} LIMIT {2}", UnifiedThreadFieldList, GetFolderTagFromMessagingFolder(folder), 20, newerThanThisTimestamp);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = threadQuery, Type = typeof(List<UnifiedThread>) });
            queryInfos.AddRange(GetThreadSubqueries());

            #endregion
            return queryInfos;
        }

        /// <summary>
        /// Backward-paging counterpart of GetUnifiedThreadNewerThanList: threads with strictly
        /// earlier timestamps, 20 rows, plus the participant lookups.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnifiedThreadOlderThanList(MessagingFolder folder, string olderThanThisTimestamp)
        {
            #region Convert to FQL Query

            var threadQuery = string.Format("SELECT {0} FROM unified_thread WHERE has_tags('{1}') AND timestamp < {3} AND archived = 0 LIMIT {2}", UnifiedThreadFieldList, GetFolderTagFromMessagingFolder(folder), 20, olderThanThisTimestamp);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = threadQuery, Type = typeof(List<UnifiedThread>) });
            queryInfos.AddRange(GetThreadSubqueries());

            #endregion
            return queryInfos;
        }

        /// <summary>
        /// Fetches up to 50 messages, and all thread actions, at or before
        /// lastThreadActionTimestamp, newest first. The &lt;= bound is inclusive, so the item at
        /// the boundary timestamp comes back again. getThreadMetaData adds the thread row and its
        /// participant lookups.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnifiedThreadEventsOlderThan(string threadId, bool getThreadMetaData = false, string lastThreadActionTimestamp = null)
        {
            // Escaping runs before the format check. It only changes quotes and backslashes, so a
            // leading 't' survives. A null threadId passes through EscapeFqlString unchanged and
            // then throws in IsOldThreadFormat.
            threadId = EscapeFqlString(threadId);
            #region FQL Query

            string messagesQuery = null;
            string threadActionsQuery = null;
            // Ids starting with 't' are matched directly on thread_id. Any other id is treated as
            // a thread_fbid and resolved to thread_id through a unified_thread subquery.
            if (IsOldThreadFormat(threadId))
            {
                messagesQuery = string.Format("SELECT {0} FROM unified_message WHERE thread_id = '{1}' AND timestamp <= {2} ORDER BY timestamp DESC LIMIT 50", UnifiedMessageFieldList, threadId, lastThreadActionTimestamp);
                threadActionsQuery = string.Format("SELECT {0} FROM unified_thread_action WHERE thread_id = '{1}' AND timestamp <= {2} ORDER BY timestamp DESC", UnifiedThreadActionFieldList, threadId, lastThreadActionTimestamp);
            }
            else
            {
                messagesQuery = string.Format("SELECT {0} FROM unified_message WHERE thread_id in (SELECT thread_id FROM unified_thread WHERE thread_fbid = '{1}') AND timestamp <= {2} ORDER BY timestamp DESC LIMIT 50", UnifiedMessageFieldList, threadId, lastThreadActionTimestamp);
                threadActionsQuery = string.Format("SELECT {0} FROM unified_thread_action WHERE thread_id in (SELECT thread_id FROM unified_thread WHERE thread_fbid = '{1}') AND timestamp <= {2} ORDER BY timestamp DESC", UnifiedThreadActionFieldList, threadId, lastThreadActionTimestamp);
            }

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Messages", Query = messagesQuery, Type = typeof(List<UnifiedMessage>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "ThreadActions", Query = threadActionsQuery, Type = typeof(List<UnifiedThreadAction>) });
            // The thread entry is keyed "Threads" because GetThreadSubqueries reads '#Threads', so
            // the two are added together.
            if (getThreadMetaData)
            {
                if (IsOldThreadFormat(threadId))
                {
                    queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = string.Format("SELECT {0} FROM unified_thread WHERE thread_id = '{1}'", UnifiedThreadFieldList, threadId), Type = typeof(List<UnifiedThread>) });
                }
                else
                {
                    queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = string.Format("SELECT {0} FROM unified_thread WHERE thread_fbid = '{1}'", UnifiedThreadFieldList, threadId), Type = typeof(List<UnifiedThread>) });
                }
                queryInfos.AddRange(GetThreadSubqueries());
            }

            #endregion

            return queryInfos;
        }

        /// <summary>
        /// Mirror of GetUnifiedThreadEventsOlderThan for newer items: timestamps at or after the
        /// given one, oldest first, still at most 50 messages, with the same inclusive boundary.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnifiedThreadEventsNewerThan(string threadId, bool getThreadMetaData = false, string lastThreadActionTimestamp = null)
        {
            threadId = EscapeFqlString(threadId);
            #region FQL Query

            string messagesQuery = null;
            string threadActionsQuery = null;
            if (IsOldThreadFormat(threadId))
            {
                messagesQuery = string.Format("SELECT {0} FROM unified_message WHERE thread_id = '{1}' AND timestamp >= {2} ORDER BY timestamp LIMIT 50", UnifiedMessageFieldList, threadId, lastThreadActionTimestamp);
                threadActionsQuery = string.Format("SELECT {0} FROM unified_thread_action WHERE thread_id = '{1}' AND timestamp >= {2} ORDER BY timestamp", UnifiedThreadActionFieldList, threadId, lastThreadActionTimestamp);
            }
            else
            {
                messagesQuery = string.Format("SELECT {0} FROM unified_message WHERE thread_id in (SELECT thread_id FROM unified_thread WHERE thread_fbid = '{1}') AND timestamp >= {2} ORDER BY timestamp LIMIT 50", UnifiedMessageFieldList, threadId, lastThreadActionTimestamp);
                threadActionsQuery = string.Format("SELECT {0} FROM unified_thread_action WHERE thread_id in (SELECT thread_id FROM unified_thread WHERE thread_fbid = '{1}') AND timestamp >= {2} ORDER BY timestamp", UnifiedThreadActionFieldList, threadId, lastThreadActionTimestamp);
            }

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Messages", Query = messagesQuery, Type = typeof(List<UnifiedMessage>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "ThreadActions", Query = threadActionsQuery, Type = typeof(List<UnifiedThreadAction>) });
            if (getThreadMetaData)
            {
                if (IsOldThreadFormat(threadId))
                {
                    queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = string.Format("SELECT {0} FROM unified_thread WHERE thread_id = '{1}'", UnifiedThreadFieldList, threadId), Type = typeof(List<UnifiedThread>) });
                }
                else
                {
                    queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = string.Format("SELECT {0} FROM unified_thread WHERE thread_fbid = '{1}'", UnifiedThreadFieldList, threadId), Type = typeof(List<UnifiedThread>) });
                }
                queryInfos.AddRange(GetThreadSubqueries());
            }

            #endregion

            return queryInfos;
        }

        /// <summary>
        /// Loads the latest limit messages and, separately, the latest limit actions (8 each by
        /// default), newest first, with no timestamp bound. Thread-format and metadata handling
        /// match the other two event methods.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnifiedThreadEventsNow(string threadId, bool getThreadMetaData = false, int limit = 8)
        {
            threadId = EscapeFqlString(threadId);
            #region FQL Query

            string messagesQuery = null;
            string threadActionsQuery = null;
            if (IsOldThreadFormat(threadId))
            {
                messagesQuery = string.Format("SELECT {0} FROM unified_message WHERE thread_id = '{1}' ORDER BY timestamp DESC LIMIT {2}", UnifiedMessageFieldList, threadId, limit);
                threadActionsQuery = string.Format("SELECT {0} FROM unified_thread_action WHERE thread_id = '{1}' ORDER BY timestamp DESC LIMIT {2}", UnifiedThreadActionFieldList, threadId, limit);
            }
            else
            {
                messagesQuery = string.Format("SELECT {0} FROM unified_message WHERE thread_id in (SELECT thread_id FROM unified_thread WHERE thread_fbid = '{1}') ORDER BY timestamp DESC LIMIT {2}", UnifiedMessageFieldList, threadId, limit);
                threadActionsQuery = string.Format("SELECT {0} FROM unified_thread_action WHERE thread_id in (SELECT thread_id FROM unified_thread WHERE thread_fbid = '{1}') ORDER BY timestamp DESC LIMIT {2}", UnifiedThreadActionFieldList, threadId, limit);
            }

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Messages", Query = messagesQuery, Type = typeof(List<UnifiedMessage>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "ThreadActions", Query = threadActionsQuery, Type = typeof(List<UnifiedThreadAction>) });
            if (getThreadMetaData)
            {
                if (IsOldThreadFormat(threadId))
                {
                    queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = string.Format("SELECT {0} FROM unified_thread WHERE thread_id = '{1}'", UnifiedThreadFieldList, threadId), Type = typeof(List<UnifiedThread>) });
                }
                else
                {
                    queryInfos.Add(new FqlMultiQueryInfo { Key = "Threads", Query = string.Format("SELECT {0} FROM unified_thread WHERE thread_fbid = '{1}'", UnifiedThreadFieldList, threadId), Type = typeof(List<UnifiedThread>) });
                }
                queryInfos.AddRange(GetThreadSubqueries());
            }

            #endregion

            return queryInfos;
        }

        /// <summary>
        /// Only the first character decides: "t123" counts as the thread_id form and "123" as a
        /// thread_fbid. The check is case-sensitive and throws on null.
        /// </summary>
        private static bool IsOldThreadFormat(string threadId)
        {
            return (threadId.StartsWith("t"));
        }

        /// <summary>
        /// Loads the user's fields from GetUserFields and the friendship rows between that user and
        /// me(). It also loads pending friend requests in either direction, the significant other's
        /// name and picture read from '#User', and the profile's can_post flag.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUser(string userId)
        {
            string userQuery = GetUserFields(userId);
            // The OR covers both orientations of the friend row, so an empty "Friends" result
            // means no row in either direction.
            string friendsQuery = string.Format("select uid1, uid2 from friend where (uid1 = {0} and uid2 = me()) or (uid1 = me() and uid2 = {0})", userId);
            string requestsQuery = string.Format("select uid_from, uid_to from friend_request where (uid_from = {0} and uid_to = me()) or (uid_from = me() and uid_to = {0})", userId);
            string significantOtherQuery = "select name, pic_square from user where uid in (select significant_other_id from #User)";
            var canPostQuery = string.Format("select can_post from profile where id = {0}", userId);

            var queryInfos = new List<FqlMultiQueryInfo>(3);
            queryInfos.Add(new FqlMultiQueryInfo { Key = "User", Query = userQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Friends", Query = friendsQuery, Type = typeof(List<Friend>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "FriendRequest", Query = requestsQuery, Type = typeof(List<Request>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "SignificantOther", Query = significantOtherQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "CanPost", Query = canPostQuery, Type = typeof(List<Profile>) });

            return queryInfos;
        }

        /// <summary>
        /// Reads the current user's messaging favourites and the 15 highest-ranked friends, highest
        /// first.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetFavouriteFriends()
        {
            var userQuery = "SELECT favorite_id, ordering FROM messaging_favorite WHERE uid=me()";
            var friendQuery = "SELECT rank, uid2 FROM friend WHERE uid1=me() ORDER BY rank DESC LIMIT 15";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "User", Query = userQuery, Type = typeof(List<Favourite>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Friends", Query = friendQuery, Type = typeof(List<Friend>) });

            return queryInfos;
        }

        /// <summary>
        /// Loads a page's details and whether me() is a fan. It also loads friends of me() who are
        /// fans, up to limit photos tagged with the page, and whether loggedInUserId administers
        /// it.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPage(string pageId, string loggedInUserId, int limit = 4)
        {
            string pageQuery = string.Format("select page_id, name, type, fan_count, location, strip_tags(description), website,phone, can_post, talking_about_count,pic_cover,categories,about,general_info,description from page where page_id={0}", pageId);
            string pageFanQuery = string.Format("select page_id from page_fan where uid = me() and page_id = {0}", pageId);
            string friendFansQuery = string.Format("SELECT uid, name, pic_square FROM user WHERE uid IN (SELECT uid from page_fan WHERE page_id={0} AND uid IN (SELECT uid2 FROM friend WHERE uid1 = me()))", pageId);
            string photosQuery = string.Format("SELECT src_small FROM photo WHERE pid in (SELECT pid from photo_tag WHERE subject = {0}) LIMIT {1}", pageId, limit);
            // A row comes back only if loggedInUserId is a page admin holding CREATE_CONTENT in
            // perms, so an empty "IsAdmin" result means no such right.
            string adminQuery = string.Format("select uid from page_admin where page_id={0} and uid ={1} and 'CREATE_CONTENT' in perms", pageId, loggedInUserId);

            var queryInfos = new List<FqlMultiQueryInfo>(3);
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Page", Query = pageQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PageFan", Query = pageFanQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PageFriendFans", Query = friendFansQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PagePhotos", Query = photosQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "IsAdmin", Query = adminQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Reduced form of GetPage with only the page row and the friend fans. Here the friend fans
        /// sit under the Key "PageFan", which in GetPage names the fan check instead.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPageDetails(string pageId)
        {
            string pageQuery = string.Format("select page_id, name, type, fan_count, location, strip_tags(description), website,phone, can_post, talking_about_count,pic_cover,categories,about,general_info,description from page where page_id={0}", pageId);
            string friendFansQuery = string.Format("SELECT uid, name, pic_square FROM user WHERE uid IN (SELECT uid from page_fan WHERE page_id={0} AND uid IN (SELECT uid2 FROM friend WHERE uid1 = me()))", pageId);

            var queryInfos = new List<FqlMultiQueryInfo>(3);
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Page", Query = pageQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PageFan", Query = friendFansQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Loads an event and its creator's picture. When limit is positive, it also loads up to
        /// limit RSVPs and the members' profiles. For limit 0 or below, both RSVP entries are left
        /// out entirely, so "Members" never references a missing '#Rsvps'.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetEvent(string eventId, int limit = 500)
        {
            var eventQuery = string.Format("SELECT eid, name, host, description, start_time, end_time, update_time, location, venue, privacy, creator, hide_guest_list, pic_square, pic_big, pic_cover from event where eid = {0}", eventId);
            var userHostQuery = "SELECT uid, pic_square FROM user WHERE uid IN (SELECT creator FROM #Event)";
            var rsvpQuery = string.Empty;
            var membersQuery = string.Empty;
            if (limit > 0)
            {
                rsvpQuery = string.Format("SELECT uid, rsvp_status FROM event_member WHERE eid = {0} LIMIT {1}", eventId, limit);
                membersQuery = GetUserNameSubquery("uid", "#Rsvps");
            }
            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Event", Query = eventQuery, Type = typeof(List<Event>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserHost", Query = userHostQuery, Type = typeof(List<User>) });
            if (limit > 0)
            {
                queryInfos.Add(new FqlMultiQueryInfo { Key = "Rsvps", Query = rsvpQuery, Type = typeof(List<EventMember>) });
                queryInfos.Add(new FqlMultiQueryInfo { Key = "Members", Query = membersQuery, Type = typeof(List<User>) });
            }
            return queryInfos;
        }

        /// <summary>
        /// Finds the sender of one of me()'s notifications by notification id and returns its
        /// picture, cover, name and uid; notificationId is inserted unquoted.
        /// </summary>
        public static IEnumerable<FqlMultiQueryInfo> GetUserPictureFromNotification(string notificationId)
        {
            var userPictureQuery = new List<FqlMultiQueryInfo>();
            string query = string.Format("SELECT pic_square, pic_cover, name, uid FROM user WHERE uid in (SELECT sender_id from notification where recipient_id = me() and notification_id={0})", notificationId);
            userPictureQuery.Add(new FqlMultiQueryInfo { Key = "UserPicture", Query = query, Type = typeof(List<User>) });
            return userPictureQuery;
        }
        /// <summary>
        /// One-entry batch for a user's pictures and name; userId is concatenated onto the query
        /// unquoted.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUserPicture(string userId)
        {
            string query = "SELECT pic_square, pic_cover, name, uid FROM user WHERE uid = " + userId;            
            var userPictureQuery = new List<FqlMultiQueryInfo>();
            userPictureQuery.Add(new FqlMultiQueryInfo { Key = "UserPicture", Query = query, Type = typeof(List<User>) });
            return userPictureQuery;
        }
        /// <summary>
        /// Looks a photo up by its pid, which is quoted and escaped, and returns its object id,
        /// album id and source url.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPictureDetails(string photoId)
        {
            string query = string.Format("SELECT object_id, aid, src, pid FROM photo WHERE pid = '{0}'",EscapeFqlString(photoId));
            var userPictureQuery = new List<FqlMultiQueryInfo>();
            userPictureQuery.Add(new FqlMultiQueryInfo { Key = "Photo", Query = query, Type = typeof(List<Photo>) });
            return userPictureQuery;
        }
        /// <summary>
        /// Event row plus the sender's picture. Unlike GetEvent, the user lookup takes senderId
        /// directly instead of reading the event's creator.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetEventBasicDetails(string eventId, string senderId)
        {
            var eventQuery = string.Format("SELECT eid, name, host, description, start_time, end_time, update_time, location, venue, privacy, creator, hide_guest_list, pic_square, pic_big, pic_cover from event where eid = {0}", eventId);
            var userHostQuery = "SELECT uid, pic_square FROM user WHERE uid = " + senderId;
            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Event", Query = eventQuery, Type = typeof(List<Event>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserSender", Query = userHostQuery, Type = typeof(List<User>) });
            return queryInfos;
        }

        /// <summary>
        /// Loads friend check-in activity, the check-in rows, the actors' profiles and profiles for
        /// the check-in pages. For the place lookup, a table name with its own WHERE clause is
        /// passed as queryName. GetUserNameSubquery splices it after FROM, so that subquery reads
        /// the checkin table rather than a '#' result.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetFriendCheckins()
        {
            var activityQuery = "SELECT checkin_id, actor_uid FROM checkin_activity WHERE filter='friend_activity'";
            var checkInQuery = "SELECT checkin_id, author_uid, page_id, coords, timestamp, tagged_uids, message, app_id, post_id, target_id, target_type FROM checkin WHERE checkin_id IN (SELECT checkin_id FROM #Activity)";
            var userNamesQuery = GetUserNameSubquery("actor_uid", "#Activity");
            var placeNamesQuery = GetUserNameSubquery("page_id", "checkin WHERE checkin_id IN (SELECT checkin_id FROM #Activity)");

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Activity", Query = activityQuery, Type = typeof(List<CheckinActivity>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "check ins", Query = checkInQuery, Type = typeof(List<Checkin>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "ActorNames", Query = userNamesQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PlaceNames", Query = placeNamesQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Loads in one batch the user's basic profile, the pages they administer and their groups
        /// (newest update first, the same text as GetGroups). It also adds friend lists from
        /// GetFriendLists, which are always those of me(), not of userId.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetHomePageData(string userId)
        {
            string userQuery = string.Format("select uid,work,current_location,first_name,last_name,name,pic,pic_big,pic_small,pic_square,pic_cover,profile_update_time,profile_url,status,locale from user where uid={0}", userId);
            string pagesQuery = string.Format("SELECT page_id,name,pic_square from page where page_id in (SELECT page_id FROM page_admin WHERE uid = {0})", userId);
            string groupsQuery = string.Format("SELECT gid, name, pic_small, icon34, icon68, description, update_time, creator FROM group WHERE version > 0 AND gid in (SELECT gid FROM group_member WHERE uid={0}) ORDER BY update_time DESC", userId);
            string friendListQuery = GetFriendLists();

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "ProfileInfo", Query = userQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Pages", Query = pagesQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Groups", Query = groupsQuery, Type = typeof(List<Group>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "FriendLists", Query = friendListQuery, Type = typeof(List<FriendList>) });

            return queryInfos;
        }

        /// <summary>
        /// Four queries for me(): unseen notifications, unseen inbox threads, unread incoming
        /// friend requests and the inbox unread count. The first three return one row per item,
        /// each selecting a single column.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetNotificationsAreaData()
        {
            var queryInfos = new List<FqlMultiQueryInfo>();
            string notificationQuery = "select is_unseen from notification where recipient_id = me() and is_unseen=1";
            string messageQuery = "select thread_id from unified_thread where has_tags('inbox') and unseen=1";
            string requestQuery = "select uid_from from friend_request where uid_to=me() and unread=1";
            string UnreadMessagesQuery = "select unread_count from unified_message_count where folder='inbox'";
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Notifications", Query = notificationQuery, Type = typeof(List<Notification>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Messages", Query = messageQuery, Type = typeof(List<UnifiedThread>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Requests", Query = requestQuery, Type = typeof(List<Request>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UnreadMessages", Query = UnreadMessagesQuery, Type = typeof(List<UnreadCountResponse>) });
            return queryInfos;
        }

        /// <summary>
        /// Ids behind the unseen state: up to 100 object ids of unseen notifications and the unseen
        /// inbox thread ids.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnseenObjects()
        {
            var queryInfos = new List<FqlMultiQueryInfo>();
            string notificationQuery = "select object_id from notification where recipient_id = me() and is_unseen=1 LIMIT 100";
            string messageQuery = "select thread_id from unified_thread where has_tags('inbox') and unseen=1";
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Notifications", Query = notificationQuery, Type = typeof(List<Notification>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Messages", Query = messageQuery, Type = typeof(List<UnifiedThread>) });
            return queryInfos;
        }

        /// <summary>
        /// The same unseen-inbox query as the two methods above, alone under the Key
        /// "UnseenMessages".
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUnseenMessagesQuery()
        {
            var queryInfos = new List<FqlMultiQueryInfo>();
            string messageQuery = "select thread_id from unified_thread where has_tags('inbox') and unseen=1";
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UnseenMessages", Query = messageQuery, Type = typeof(List<UnifiedThread>) });
            return queryInfos;
        }

        /// <summary>
        /// Returns place rows for the page ids in column field of queryName. queryName is spliced
        /// after FROM, so it is normally a '#Key' reference.
        /// </summary>
        public static string GetPlace(string field, string queryName)
        {
            return string.Format("SELECT page_id, name, description, latitude, longitude, pic_square from place where page_id in (SELECT {0} from {1})", field, queryName);
        }

        /// <summary>
        /// Returns photo_src rows for the attachment column of queryName, narrowest first. Callers
        /// here pass '#Feed', '#MostRecent' or '#Comments'.
        /// </summary>
        public static string GetImages(string queryName)
        {
            return string.Format("SELECT photo_id, src, width, height FROM photo_src WHERE photo_id IN (SELECT attachment from {0}) ORDER BY width", queryName);
        }

        /// <summary>
        /// Loads a place, the people there now, the page details behind it and whether userId is a
        /// fan. The here-now lookup passes a place_here_now table with a WHERE clause as queryName,
        /// so actor_uid is read from that table directly.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPlaceById(string placeId, string userId)
        {
            var placeQuery = string.Format("SELECT page_id, name, description, latitude, longitude, checkin_count, display_subtext, pic_square FROM place WHERE page_id = {0}", placeId);
            var hereNowQuery = GetUserNameSubquery("actor_uid", string.Format("place_here_now WHERE page_id = {0}", placeId));
            var placeInfoQuery = string.Format("select name, type, fan_count, location, phone, is_community_page, pic_cover, website, about, attire, company_overview, culinary_team, description, food_styles, general_manager, hours, mission, parking, payment_options, press_contact, price_range, products, public_transit, restaurant_services, restaurant_specialties    from page where page_id={0}", placeId);
            var pageFanQuery = string.Format("select page_id from page_fan where uid = {0} and page_id = {1}", userId, placeId);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Place", Query = placeQuery, Type = typeof(List<Place>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "HereNow", Query = hereNowQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PlaceInfo", Query = placeInfoQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PageFan", Query = pageFanQuery, Type = typeof(List<Page>) });
            return queryInfos;
        }

        /// <summary>
        /// Returns the current user's settings rows for the 'places' project.
        /// </summary>
        public static string GetPlacesSettings()
        {
            return "SELECT project, setting, value FROM user_settings WHERE project = 'places'";
        }

        /// <summary>
        /// Returns places whose distance() from the coordinate is under 750, with that distance, at
        /// most limit rows, followed by the page lookup from GetOrSearchNearbyPlaces.
        /// InvariantCulture keeps the decimal point a '.', so a comma-decimal device culture still
        /// writes 47.5 rather than 47,5.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetNearbyPlaces(GeoCoordinate coordinate, int limit)
        {
            string placesQuery = string.Format(CultureInfo.InvariantCulture, "SELECT page_id, name, description, latitude, longitude, checkin_count, display_subtext, pic_square, distance(latitude, longitude, \"{0}\", \"{1}\") FROM place WHERE distance(latitude, longitude, \"{0}\", \"{1}\") < {2} LIMIT {3}",
                                coordinate.Latitude, coordinate.Longitude, 750d, limit);

            return GetOrSearchNearbyPlaces(placesQuery);
        }

        /// <summary>
        /// A place qualifies if it is within a distance() of 3000 and matches CONTAINS on the
        /// escaped text, or if it matches the text anywhere. Each inner selection is capped at
        /// 100000 and the outer query at limit. The result then gets the same page lookup as
        /// GetNearbyPlaces.
        /// </summary>
        public static List<FqlMultiQueryInfo> SearchNearbyPlaces(GeoCoordinate coordinate, string placeQuery, int limit)
        {
            string searchPlacesQuery = string.Format(CultureInfo.InvariantCulture, "SELECT page_id, name, description, latitude, longitude, checkin_count, display_subtext, pic_square, distance(latitude, longitude, \"{0}\", \"{1}\") FROM place WHERE page_id IN (SELECT page_id FROM place WHERE distance(latitude, longitude,  \"{0}\", \"{1}\") < {2} AND CONTAINS('{3}') LIMIT 100000) OR page_id IN (SELECT page_id FROM place WHERE CONTAINS('{3}') LIMIT 100000) LIMIT {4}",
                                                    coordinate.Latitude, coordinate.Longitude, 3000d, EscapeFqlString(placeQuery), limit);
            return GetOrSearchNearbyPlaces(searchPlacesQuery);
        }

        /// <summary>
        /// Reads the privacy_setting row named by DefaultStreamPrivacyName, including its allow,
        /// deny, networks and friends values.
        /// </summary>
        public static string GetDefaultPrivacySettings()
        {
            return string.Format("SELECT name, value, description, allow, deny, networks, friends FROM privacy_setting WHERE name = '{0}'", DefaultStreamPrivacyName);
        }

        /// <summary>
        /// Lists events the user belongs to that start after the beginning of today, the user's
        /// RSVP status for each and the creators' pictures. A null or empty userId becomes me() and
        /// is inserted bare, so the function call stays intact.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUpcomingEvents(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                userId = "me()";
            }

            // start_time is compared with DateHelper.ConvertToUnixTime(DateTime.Today).
            // DateTime.Today is local midnight, so events later today still qualify.
            string eventsQuery = string.Format("SELECT eid, start_time, name, host, description, pic_square, pic_cover, creator, end_time, location, venue from event where start_time > {0} and eid in (select eid from event_member where uid = {1})", DateHelper.ConvertToUnixTime(DateTime.Today), userId);
            string eventUserQuery = string.Format("SELECT eid, uid, rsvp_status FROM event_member WHERE uid = {0} AND eid IN (select eid from #Events)", userId);
            string userHostQuery = "SELECT uid, pic_square FROM user WHERE uid IN (SELECT creator FROM #Events)";

            return new List<FqlMultiQueryInfo>
				{
					new FqlMultiQueryInfo { Key = "Events", Query = eventsQuery, Type = typeof(List<Event>) },
					new FqlMultiQueryInfo { Key = "UserStatus", Query = eventUserQuery, Type = typeof(List<EventMember>) },
					new FqlMultiQueryInfo { Key = "UserHosts", Query = userHostQuery, Type = typeof(List<User>) }
				};
        }

        public static string GetPhotosForGroup(string groupId)
        {
            // Returns photos tagged with groupId. The verbatim string keeps its line breaks and
            // indentation inside the query text.
            var query = string.Format(@"SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption, caption_tags, created,modified,object_id 
                        FROM photo 
                        WHERE pid IN (SELECT pid FROM photo_tag WHERE subject={0}) ", groupId);
            return query;
        }

        /// <summary>
        /// Loads up to rowLimit albums owned by userId and their cover photos. It also loads every
        /// photo tagged with userId, newest first, and userId's tag coordinates in those photos via
        /// '#Photos'.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPhotosForUser(string userId, int rowLimit)
        {
            var albumsQuery = string.Format("SELECT {0} FROM album WHERE owner = {1} LIMIT {2}", AlbumFieldList, userId, rowLimit);
            var coverPhotoQuery = "SELECT pid,aid,owner,src,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,created,modified,object_id FROM photo WHERE pid IN (SELECT cover_pid FROM #Album)";
            var photoTagsQuery = string.Format("SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,created,modified,object_id FROM photo WHERE pid in (SELECT pid from photo_tag WHERE subject = {0}) ORDER BY modified DESC", userId);
            var photoTagCoOrdQuery = string.Format("SELECT pid, xcoord, ycoord from photo_tag where pid in (select pid from #Photos) and subject =  {0}", userId);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Album", Query = albumsQuery, Type = typeof(List<Album>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "CoverPhoto", Query = coverPhotoQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Photos", Query = photoTagsQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TagCoOrds", Query = photoTagCoOrdQuery, Type = typeof(List<UserTaggedPhoto>) });

            return queryInfos;

        }
        /// <summary>
        /// Yields the album's aid when userId owns an album with that object id; an empty result
        /// means no match.
        /// </summary>
        public static string AlbumExist(string userId, string albumId)
        {
            return string.Format("SELECT aid FROM album WHERE owner = {0} AND object_id = '{1}'", userId, EscapeFqlString(albumId));
            
        }
        /// <summary>
        /// Like GetPhotosForUser without the tagged photos: albums and their covers only. This
        /// cover query leaves out the src column.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetAlbums(string userId, int rowLimit)
        {
            var albumsQuery = string.Format("SELECT {0} FROM album WHERE owner = {1} LIMIT {2}", AlbumFieldList, userId, rowLimit);
            var coverPhotoQuery = "SELECT pid,aid,owner,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,created,modified,object_id FROM photo WHERE pid IN (SELECT cover_pid FROM #Album)";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Album", Query = albumsQuery, Type = typeof(List<Album>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "CoverPhoto", Query = coverPhotoQuery, Type = typeof(List<Photo>) });
            return queryInfos;
        }

        /// <summary>
        /// Returns albums of userId whose type equals the escaped albumType.
        /// </summary>
        public static string GetAlbumByType(string userId, string albumType)
        {
            var albumsQuery = string.Format("SELECT {0} FROM album WHERE owner = {1} AND type = '{2}'", AlbumFieldList, userId, EscapeFqlString(albumType));
            return albumsQuery;
        }

        /// <summary>
        /// Maps a pid, quoted and escaped, to the photo's object id and album id.
        /// </summary>
        public static string GetPhotoFromFqlPid(string photoId)
        {
            string query = string.Format("SELECT object_id, aid FROM photo WHERE pid = '{0}'", EscapeFqlString(photoId));
            return query;
        }

        /// <summary>
        /// Returns friend lists owned by the current user. The query always uses me() and takes no
        /// user parameter.
        /// </summary>
        public static string GetFriendLists()
        {
            return "SELECT flid, name, owner, type from friendlist where owner = me()";
        }

        /// <summary>
        /// Returns profiles of everyone with a pending friend request to me(), including mutual
        /// friend counts.
        /// </summary>
        public static string GetFriendRequests()
        {
            return "SELECT uid, name, pic_square, affiliations,mutual_friend_count  FROM user WHERE uid in (SELECT uid_from FROM friend_request WHERE uid_to=me())";
        }

        /// <summary>
        /// Returns a single group by gid, with the same version &gt; 0 restriction as GetGroups
        /// plus cover and privacy columns.
        /// </summary>
        public static string GetGroup(string groupId)
        {
            return string.Format("SELECT gid, name, pic_small, icon34, icon68, description, update_time, creator, pic_cover, privacy FROM group WHERE version > 0 AND gid={0}", groupId);
        }

        public static string GetGroups(string userId)
        {
            return string.Format("SELECT gid, name, pic_small, icon34, icon68, description, update_time, creator FROM group WHERE version > 0 AND gid in (SELECT gid FROM group_member WHERE uid={0}) ORDER BY update_time DESC", userId);
        }

        /// <summary>
        /// Loads up to limit group members sorted by name, plus up to limit photo tags whose
        /// subject is the group.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetGroupDetails(string groupId, int limit)
        {
            string groupMembersQuery = string.Format("SELECT uid,name,pic_square from user where uid in (SELECT uid FROM group_member WHERE gid = {0}) ORDER BY name LIMIT {1}", groupId, limit);
            string groupPhotosQuery = string.Format("SELECT xcoord FROM photo_tag WHERE subject={0} LIMIT {1}", groupId, limit);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Members", Query = groupMembersQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Photos", Query = groupPhotosQuery, Type = typeof(List<Tag>) });

            return queryInfos;
        }

        /// <summary>
        /// One page of group members. Sorting by name gives LIMIT and OFFSET a stable order to step
        /// through: limit 50 with offset 100 returns members 101 to 150.
        /// </summary>
        public static string GetGroupMembers(string groupId, int limit, int offset)
        {
            string groupMembersQuery = string.Format("SELECT uid,name,pic_square from user where uid in (SELECT uid FROM group_member WHERE gid = {0}) ORDER BY name LIMIT {1} OFFSET {2}", groupId, limit, offset);
            return groupMembersQuery;
        }

        /// <summary>
        /// Resolves a username to id, name and type in the profile table; the name is quoted and
        /// escaped.
        /// </summary>
        public static string GetUserBasic(string userName)
        {
            return string.Format("select id, name, type from profile where username='{0}'", EscapeFqlString(userName));
        }

        /// <summary>
        /// Same profile lookup by id. Here the id is quoted and escaped, unlike most id parameters
        /// in this class.
        /// </summary>
        public static string GetUserBasicById(string userId)
        {
            return string.Format("select id, name, type from profile where id='{0}'", EscapeFqlString(userId));
        }

        /// <summary>
        /// Standalone form of the user query that GetUser places under "User".
        /// </summary>
        public static string GetUserInfo(string userId)
        {
            return GetUserFields(userId);
        }

        /// <summary>
        /// Loads a profile screen: the user's detail row, liked pages, tagged photos, subscriptions
        /// and subscribers (each capped by limit), and the significant other read from
        /// '#UserProfile'. It also adds the friendship and friend-request rows between the user and
        /// me().
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUserProfileInfo(string userId, int limit)
        {
            var queryInfos = new List<FqlMultiQueryInfo>();

            string userQuery = string.Format("SELECT uid,first_name,last_name,name,pic,pic_big,pic_cover,current_location,hometown_location,education_history,work_history,likes_count,friend_count,mutual_friend_count,languages,sex,about_me,birthday_date,quotes,meeting_sex,relationship_status,religion,political,activities,books,interests,movies,music,tv,website,subscriber_count,significant_other_id,can_post FROM user WHERE uid = {0}", userId);
            string userSubQuery = "SELECT uid,name,pic_square FROM user WHERE uid IN (SELECT significant_other_id FROM #UserProfile)";
            string userLikesQuery = string.Format("SELECT page_id from page where page_id in (SELECT page_id FROM page_fan WHERE uid = {0}) LIMIT {1}", userId, limit);
            string photosQuery = string.Format("SELECT src_small FROM photo WHERE pid in (SELECT pid from photo_tag WHERE subject = {0}) LIMIT {1}", userId, limit);
            // LIMIT sits inside the subscription subquery, so at most limit ids are fed into the
            // user lookup.
            string subscriptionsQuery = string.Format("SELECT pic, pic_square FROM user WHERE uid IN (SELECT subscribed_id FROM subscription WHERE subscriber_id = {0} LIMIT {1})", userId, limit);
            string subscribersQuery = string.Format("SELECT pic, pic_square FROM user WHERE uid IN (SELECT subscriber_id FROM subscription WHERE subscribed_id = {0} LIMIT {1})", userId, limit);
            string friendQuery = string.Format("select uid1, uid2 from friend where (uid1 = {0} and uid2 = me()) or (uid1 = me() and uid2 = {0})", userId);
            string friendRequestQuery = string.Format("select uid_from, uid_to from friend_request where (uid_from = {0} and uid_to = me()) or (uid_from = me() and uid_to = {0})", userId);

            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserProfile", Query = userQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "LikesImages", Query = userLikesQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PhotosImages", Query = photosQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "SubscriptionsImages", Query = subscriptionsQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "SubscribersImages", Query = subscribersQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "SignificantOther", Query = userSubQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Friends", Query = friendQuery, Type = typeof(List<Friend>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "FriendRequest", Query = friendRequestQuery, Type = typeof(List<Request>) });
            

            return queryInfos;
        }

        /// <summary>
        /// Builds two id lists, the user's subscribers and subscriptions, then looks up name and
        /// picture for each via '#MySubscribers' and '#MySubscriptions'.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetUserSubscriptions(string userId)
        {
            string mysubscribersQuery = string.Format("select subscriber_id from subscription where subscribed_id = {0} ", userId);
            string mysubscriptionsQuery = string.Format("select subscribed_id from subscription where subscriber_id = {0} ", userId);
            string allsubscribersQuery = "SELECT uid,name,pic_square FROM user WHERE uid IN (SELECT subscriber_id FROM #MySubscribers)";
            string allsubscriptionsQuery = "SELECT uid,name,pic_square FROM user WHERE uid IN (SELECT subscribed_id FROM #MySubscriptions)";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "MySubscribers", Query = mysubscribersQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "MySubscriptions", Query = mysubscriptionsQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "AllSubscribers", Query = allsubscribersQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "AllSubscriptions", Query = allsubscriptionsQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Returns members of one friend list with names and birthdays; friendList is the flid and
        /// is inserted bare.
        /// </summary>
        public static string GetFriendListMembers(string friendList)
        {
            return string.Format("SELECT uid,name,first_name,last_name,birthday,birthday_date,pic_square from user where uid in (SELECT uid FROM friendlist_member WHERE flid = {0})", friendList);
        }

        /// <summary>
        /// Returns a friend list's row and its members; the members query is built by
        /// GetFriendListMembers.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetFriendListDetails(string friendList)
        {
            string friendListQuery = string.Format("SELECT flid, name, count, owner from friendlist where flid = {0}", friendList);
            string friendListMembersQuery = GetFriendListMembers(friendList);

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Details", Query = friendListQuery, Type = typeof(List<FriendList>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Members", Query = friendListMembersQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Returns up to rowLimit of me()'s notes, with content passed through strip_tags. GetNote
        /// returns the unstripped content for one note.
        /// </summary>
        public static string GetNotes(int rowLimit)
        {
            return string.Format("SELECT uid, note_id, title, strip_tags(content), created_time, updated_time FROM note WHERE uid = me() LIMIT {0}", rowLimit);
        }

        public static string GetNote(string noteId)
        {
            return string.Format("SELECT uid, note_id, title, content, created_time, updated_time FROM note WHERE note_id = {0}", noteId);
        }

        /// <summary>
        /// Loads pages the user administers and pages the user is a fan of, then names and types
        /// for both sets, sorted by name under the Key "UserOwner". That final query filters the
        /// page table, so a page in both sets appears once.
        /// </summary>
        public static List<FqlMultiQueryInfo> GetPages(string userId)
        {
            var queryInfos = new List<FqlMultiQueryInfo>();

            string ownedPagesQuery = string.Format("SELECT page_id from page where page_id in (SELECT page_id FROM page_admin WHERE uid = {0})", userId);
            string likedPagesQuery = string.Format("SELECT page_id from page where page_id in (SELECT page_id FROM page_fan WHERE uid = {0})", userId);
            string userQuery = "SELECT page_id, name,type from page where page_id IN (SELECT page_id FROM #OwnedPages) or page_id IN (SELECT page_id FROM #LikedPages) ORDER BY name";

            queryInfos.Add(new FqlMultiQueryInfo { Key = "OwnedPages", Query = ownedPagesQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "LikedPages", Query = likedPagesQuery, Type = typeof(List<Page>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserOwner", Query = userQuery, Type = typeof(List<Page>) });

            return queryInfos;
        }

        /// <summary>
        /// Returns friends of me() whose online_presence is "active", with their last active time.
        /// </summary>
        public static string GetOnlineFriends()
        {
            string query = "SELECT uid, online_presence, last_active FROM user WHERE uid IN (SELECT uid1 FROM friend WHERE uid2 = me()) and online_presence = \"active\"";
            return query;
        }

        /// <summary>
        /// One page of the user's friends with contact fields; LIMIT and OFFSET page through them,
        /// so limit 100 with offset 200 skips the first 200 rows.
        /// </summary>
        public static string GetFriends(int limit, int offset, string userId)
        {
            string query = string.Format("SELECT uid, name, first_name, middle_name, last_name, birthday, birthday_date, pic_square,online_presence, last_active, profile_update_time, email, phones.country_code, phones.number, phones.phone_type, current_address, pic_big, pic_large   FROM user WHERE uid IN (SELECT uid1 FROM friend WHERE uid2 = {0}) LIMIT {1} OFFSET {2}", userId, limit, offset);
            return query;
        }

        #region Private Methods

        /// <summary>
        /// Fetches the album, its photos and the names of its owners.
        /// </summary>
        /// <param name="albumClause"></param>
        /// <returns></returns>
        private static List<FqlMultiQueryInfo> GetPhotosInternal(string albumClause)
        {
            // albumClause is placed straight after WHERE, so it must be a complete condition, with
            // any quoted value already escaped by the caller. Photos are joined through
            // album_object_id against '#Album'.object_id, which is why object_id must stay in
            // AlbumFieldList.
            var albumInfo = string.Format("SELECT {0} FROM album WHERE {1}", AlbumFieldList, albumClause);
            var photosByAlbumQuery = "SELECT pid,aid,owner,src,src_small,src_big,src_big_height,src_big_width,link,caption,caption_tags,created,modified,object_id FROM photo WHERE album_object_id IN (SELECT object_id from #Album) LIMIT 1000";
            var userInfo = "SELECT uid, name FROM user WHERE uid in (SELECT owner FROM #Album)";
            var pageInfo = "SELECT page_id, name FROM page WHERE page_id in (SELECT owner FROM #Album)";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Album", Query = albumInfo, Type = typeof(List<Album>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Photos", Query = photosByAlbumQuery, Type = typeof(List<Photo>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "UserOwner", Query = userInfo, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "PageOwner", Query = pageInfo, Type = typeof(List<Page>) });
            return queryInfos;
        }

        /// <summary>
        /// Maps the folder to the tag passed to has_tags(). Any value other than Inbox, Other or
        /// Spam falls back to "inbox".
        /// </summary>
        private static string GetFolderTagFromMessagingFolder(MessagingFolder folder)
        {
            string folderTag;
            switch (folder)
            {
                case MessagingFolder.Inbox:
                    folderTag = "inbox";
                    break;

                case MessagingFolder.Other:
                    folderTag = "other";
                    break;

                case MessagingFolder.Spam:
                    folderTag = "spam";
                    break;

                default:
                    folderTag = "inbox";
                    break;
            }
            return folderTag;
        }

        /// <summary>
        /// Participant and object-participant profiles for whatever the caller's "Threads" entry
        /// returns. The caller must add an entry with that Key, or these references have nothing to
        /// read.
        /// </summary>
        private static List<FqlMultiQueryInfo> GetThreadSubqueries()
        {
            var participantsQuery = "SELECT id, name, pic_square, type FROM profile WHERE id IN (SELECT participants FROM #Threads)";
            var objectParticipantsQuery = "SELECT id, name, pic_square, type FROM profile WHERE id IN (SELECT object_participants FROM #Threads)";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Participants", Query = participantsQuery, Type = typeof(List<User>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "ObjectParticipants", Query = objectParticipantsQuery, Type = typeof(List<User>) });

            return queryInfos;
        }

        /// <summary>
        /// Returns the post plus its images and places under the Keys "MostRecent", "Images" and
        /// "TaggedPlaces". GetPostLikes and GetPostComments extend their profile lookups with
        /// columns of '#MostRecent', so that Key must stay fixed. GetPost names the same place
        /// query "Places" instead.
        /// </summary>
        private static List<FqlMultiQueryInfo> GetLoadPostQueries(string postId)
        {
            string postQuery = string.Format("SELECT {0} FROM stream WHERE post_id = '{1}'", StreamFieldList, EscapeFqlString(postId));
            var imageQuery = GetImages("#MostRecent");
            var placesQuery = GetPlace("place", "#MostRecent");
            
            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "MostRecent", Query = postQuery, Type = typeof(List<Post>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Images", Query = imageQuery, Type = typeof(List<PhotoSource>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "TaggedPlaces", Query = placesQuery, Type = typeof(List<Place>) });

            return queryInfos;
        }

        /// <summary>
        /// Wraps a caller-built place query as "Places", unchanged, and adds page details read from
        /// '#Places'.
        /// </summary>
        private static List<FqlMultiQueryInfo> GetOrSearchNearbyPlaces(string placesQuery)
        {
            string placesSubQuery = placesQuery;
            string placeNamesQuery = "SELECT page_id, name, fan_count, were_here_count, location FROM page WHERE page_id IN (SELECT page_id from #Places)";

            var queryInfos = new List<FqlMultiQueryInfo>();
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Places", Query = placesSubQuery, Type = typeof(List<Place>) });
            queryInfos.Add(new FqlMultiQueryInfo { Key = "Pages", Query = placeNamesQuery, Type = typeof(List<Page>) });

            return queryInfos;
        }

        /// <summary>
        /// Returns profile id, name, pictures and type for the ids in column field of queryName.
        /// queryName goes after FROM, so it can be a '#Key' reference or, as in GetFriendCheckins
        /// and GetPlaceById, a table name with its own WHERE clause. Example: ("actor_id", "#Feed")
        /// gives "... where id in (SELECT actor_id from #Feed)".
        /// </summary>
        private static string GetUserNameSubquery(string field, string queryName)
        {
            return string.Format("SELECT id, name, pic_square, type, pic_big from profile where id in (SELECT {0} from {1})", field, queryName);
        }

        /// <summary>
        /// A null, empty or whitespace lastRequestedDateTime gives an unconditional row for userId;
        /// otherwise a profile_update_time comparison is added. Example: userId "5" with "900"
        /// gives "... where uid=5 AND profile_update_time &gt; 900".
        /// </summary>
        private static string GetUserProfileSubquery(string userId, string queryName, string lastRequestedDateTime)
        {
            if (string.IsNullOrWhiteSpace(lastRequestedDateTime))
            {
                return string.Format("select uid,birthday,birthday_date,first_name,last_name,name,pic_large,profile_update_time,status from user where uid={0}", userId);
            }

            return string.Format("select uid,birthday,birthday_date,first_name,last_name,name,pic_large,profile_update_time,status from user where uid={0} AND profile_update_time > {1}", userId, lastRequestedDateTime);
        }

        /// <summary>
        /// Full user column list, shared by GetUser and GetUserInfo.
        /// </summary>
        private static string GetUserFields(string userId)
        {
            return string.Format("select uid,about_me,activities,birthday,birthday_date,books,current_location,education_history,first_name,hometown_location,interests,last_name,meeting_for,meeting_sex,movies,music,name,notes_count,pic,pic_big,pic_large,pic_small,pic_square,pic_cover,political,profile_update_time,profile_url,proxied_email,quotes,relationship_status,religion,sex,significant_other_id,status,timezone,tv,wall_count,work_history,website from user where uid={0}", userId);
        }

        /// <summary>
        /// Builds the paging tail on updated_time. With a non-empty lastPostDateTime, latestPosts
        /// true asks for rows updated after it and false for rows before it; either way the result
        /// is newest first and limited. Example: ("1000", false, 25) gives "AND updated_time &lt;
        /// 1000 ORDER BY updated_time DESC LIMIT 25", and ("", true, 25) gives "ORDER BY
        /// updated_time DESC LIMIT 25".
        /// </summary>
        private static string GetUpdatedDateCondition(string lastPostDateTime, bool latestPosts, int limit)
        {
            var condition = string.Empty;
            if (!string.IsNullOrEmpty(lastPostDateTime))
            {
                condition = latestPosts ? "AND updated_time >" : "AND updated_time <";
            }

            // At this point condition is either empty or one of two fixed literals, so the
            // whitespace test is the same as an emptiness test.
            if (string.IsNullOrWhiteSpace(condition))
            {
                return "ORDER BY updated_time DESC LIMIT " + limit;
            }

            return string.Format("{0} {1} ORDER BY updated_time DESC LIMIT {2}", condition, lastPostDateTime, limit);
        }

        /// <summary>
        /// created_time version of GetUpdatedDateCondition, used by the first GetFeed overload. Its
        /// output starts with AND or ORDER BY, so it must follow a complete WHERE condition.
        /// Example: ("1000", true, 20) gives "AND created_time &gt; 1000 ORDER BY created_time DESC
        /// LIMIT 20".
        /// </summary>
        private static string GetCreatedDateCondition(string lastPostDateTime, bool latestPosts, int limit)
        {
            var condition = string.Empty;
            if (!string.IsNullOrEmpty(lastPostDateTime))
            {
                condition = latestPosts ? "AND created_time >" : "AND created_time <";
            }

            if (string.IsNullOrWhiteSpace(condition))
            {
                return "ORDER BY created_time DESC LIMIT " + limit;
            }

            return string.Format("{0} {1} ORDER BY created_time DESC LIMIT {2}", condition, lastPostDateTime, limit);
        }

        /// <summary>
        /// Builds inclusive created_time bounds without ORDER BY or LIMIT, which callers append
        /// themselves. A start alone gives '&gt;=', an end alone gives '&lt;=', and both give a
        /// range: ("100", "200") yields "AND created_time &gt;= 100 AND created_time &lt;= 200".
        /// The endTime check runs first, so with both empty the '&gt;=' form comes out with no
        /// value; at least one bound is needed for a complete condition.
        /// </summary>
        private static string GetCreatedDateCondition(string startTime, string endTime)
        {
            if (string.IsNullOrEmpty(endTime))
            {
                return string.Format("AND created_time >= {0}", startTime);
            }
            if (string.IsNullOrEmpty(startTime))
            {
                return string.Format("AND created_time <= {0}", endTime);
            }
            return string.Format("AND created_time >= {0} AND created_time <= {1}", startTime, endTime);

        }

        /// <summary>
        /// Joins the values as escaped, single-quoted items separated by ", ". For ["a", "b'c"] it
        /// gives 'a', 'b\'c'. No separator follows the last item, an empty list gives an empty
        /// string, and a null list throws when Count is read.
        /// </summary>
        private static string GetCommaSeperatedInCondition(IList<string> values)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                builder.Append("'");
                builder.Append(EscapeFqlString(values[i]));
                builder.Append("'");
                if (i < values.Count - 1)
                {
                    builder.Append(", ");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped. In the other order, the backslash
        /// added before a quote would itself be doubled, leaving an escaped backslash followed by a
        /// bare quote. Example: it's becomes it\'s and a\b becomes a\\b. Null and empty strings are
        /// returned unchanged.
        /// </summary>
        internal static string EscapeFqlString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #endregion

    }
}
