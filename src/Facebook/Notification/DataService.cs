/*
 * Fetches Facebook data for notification handling, using FQL multiqueries and Graph API requests
 * sent through FacebookData.Current. Callback-style Graph calls are wrapped in
 * TaskCompletionSource objects so callers can await them. Multiquery results come back as a list
 * of typed lists in query order, and each method reads them by index, sometimes removing the
 * leading entries so that only feed results are left for FeedHelper. Most public methods catch
 * WebException and route it to HandleWebException, log any other exception, and return null. The
 * class keeps no instance state apart from its two constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Networking.PushNotifications;
using Windows.UI.Popups;
using Facebook.Api;
using Facebook.Data.Helpers;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Models.Messaging;
using Facebook.Models.PushNotifications;
using Facebook.Notification.Models;
using Facebook.Services;
using Facebook.Utils;
using Microsoft.Phone.Notification;

namespace Facebook.Notification
{
    /// <summary>
    /// Provides methods to grab data from
    /// facebook's cloud in an async manner.
    /// </summary>
    public class DataService
    {
        /// <summary>
        /// Key under which NotificationSummary stores the unseen thread count, and only when the
        /// caller says it has a message tile.
        /// </summary>
        public const string SummaryMessages = "Messages";
        /// <summary>
        /// Key for the overall count, which NotificationSummary writes after the per-id counts.
        /// </summary>
        public const string SummaryGeneralCount = "GeneralCount";

        /// <summary>
        /// Wraps the callback-style GraphGet in a Task. The album node is asked for its photos with
        /// only their source field. The returned task finishes when GraphGet completes the supplied
        /// source.
        /// </summary>
        public Task<GraphApiAlbum> GetPhotosForAlbum(string albumId)
        {
            // GraphGet completes this source, and the caller awaits its Task.
            TaskCompletionSource<GraphApiAlbum> taskCompletionSource = new TaskCompletionSource<GraphApiAlbum>();
            FacebookData.Current.GraphGet<GraphApiAlbum>(string.Format("/{0}?fields=photos.fields(source)", albumId), taskCompletionSource);
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Sends one batch of feed requests, each asking for a single newest item, and returns the
        /// raw response bodies in the order BatchQuery yields them. A null or empty id list returns
        /// null, not an empty list.
        /// </summary>
        public async Task<List<string>> GetLatestPostForSecondaryFeeds(List<long> feedIds)
        {
            if (feedIds == null || feedIds.Count == 0)
                return null;

            var nameReplacers = new Dictionary<string, string>();
            var batchRequests = new List<BatchRequest>();
            // Only the first 50 ids are requested. For example, 60 ids produce 50 requests, and
            // the last 10 feeds are not queried at all.
            foreach (var id in feedIds.Take(50))
            {
                // Each request uses GET with the relative path "{id}/feed?limit=1". The other two
                // constructor arguments are empty strings.
                var requestInfo = new BatchRequest("GET", string.Empty, string.Format("{0}/feed?limit=1", id), string.Empty);
                batchRequests.Add(requestInfo);
            }

            if (batchRequests.Count == 0)
                return null;
            
            List<string> finalResult = new List<string>();
            // Bodies are kept as unparsed strings, so the caller is left to parse each feed
            // response.
            var batchResult = await FacebookData.Current.BatchQuery(batchRequests, nameReplacers);
            foreach (var item in batchResult)
                finalResult.Add(item.Body);

            return finalResult;
        }

        /// <summary>
        /// The outcome goes through the supplied completion source rather than a return value, so
        /// the caller must await that source's Task. The event detail queries are placed first and
        /// the feed queries after them, and the callback relies on that order.
        /// </summary>
        public void BasicEventDetails(string eventId, string senderId, string userId, TaskCompletionSource<BasicEventDetailsResult> taskCompletionSource)
        {
            // Extra request parameter sent along with the multiquery, passed as Multiquery's last
            // argument.
            var migrationsOverride = new KeyValuePair<string, string>("migrations_override", "{\"events_timezone\":true}");
            var multiqueryRequests = FqlQueries.GetEventBasicDetails(eventId, senderId);
            var feedQueryRequests = FqlQueries.GetFeed(FeedType.EventWall, eventId, 1);
            // The callback reads results[0] as events and results[1] as users, then strips both.
            // What remains must be exactly the feed results that JoinQueryResults expects.
            multiqueryRequests.AddRange(feedQueryRequests);

            FacebookData.Current.Multiquery(multiqueryRequests, (results, error) =>
                                                                     {
                                                                         // On success the event, sender and latest wall post
                                                                         // are assembled into one result. On error the error
                                                                         // is logged and set as the task's exception.
                                                                         if (error == null)
                                                                         {
                                                                             // FirstOrDefault leaves event0 null when the event
                                                                             // query returned no rows.
                                                                             var events = (List<Event>)results[0];
                                                                             var event0 = events.FirstOrDefault();

                                                                             User loggedInUser = null;
                                                                             var users = (List<User>)results[1];
                                                                             // The sender is the user whose UserId matches
                                                                             // senderId. It stays null when the user list is null
                                                                             // or has no match.
                                                                             if (users != null)
                                                                                 loggedInUser = users.FirstOrDefault(u => u.UserId == senderId);

                                                                             // get the sender
                                                                             Post wall = null;

                                                                             // remove the first two items which relates to the data above
                                                                             results.RemoveAt(0);
                                                                             // Removing index 0 twice drops the event and user
                                                                             // lists. For example, [events, users, f1, f2]
                                                                             // becomes [f1, f2].
                                                                             results.RemoveAt(0);

                                                                             try
                                                                             {
                                                                                 // Only the first joined post is kept, as the most
                                                                                 // recent wall entry.
                                                                                 var wallJoined = FeedHelper.JoinQueryResults(results, FeedType.EventWall, userId, true, false);
                                                                                 wall = wallJoined.FirstOrDefault();
                                                                             }
                                                                             catch (Exception e)
                                                                             {
                                                                                 // A failure while joining the feed faults the task
                                                                                 // instead of returning partial data. The return
                                                                                 // stops SetResult from running after SetException,
                                                                                 // which would throw.
                                                                                 taskCompletionSource.SetException(e);
                                                                                 return;
                                                                             }

                                                                             // Any of the three values may be null when its query
                                                                             // returned no rows.
                                                                             taskCompletionSource.SetResult(new BasicEventDetailsResult { FacebookEvent = event0, LastPost = wall, Sender = loggedInUser });
                                                                             return;
                                                                         }

                                                                         // Query errors are logged, then passed on to the
                                                                         // awaiting caller as the task's exception.
                                                                         Log.Write(error.ToString());
                                                                         taskCompletionSource.SetException(error);
                                                                     }, new List<KeyValuePair<string, string>> { migrationsOverride });

        }

        /// <summary>
        /// Counts unseen notifications and threads, then builds a dictionary keyed by Messages, by
        /// each grouping id, and by GeneralCount. For example, with 5 notifications and 2 threads,
        /// hasMessageTile true gives Messages 2 and GeneralCount 5, while false gives GeneralCount
        /// 7 and no Messages key. Any failure ends in null.
        /// </summary>
        public async Task<NotificationCountSummary> NotificationSummary(IList<long> objectIdToGroupBy, bool hasMessageTile)
        {
            try
            {
                var unseenQuery = FqlQueries.GetUnseenObjects();
                var result = await FacebookData.Current.Multiquery(unseenQuery);

                // These are "as" casts, so a type mismatch yields null. The Count calls below
                // would then throw, and the general handler logs the exception and returns null.
                var notifications = result[0] as List<Facebook.Models.Notification>;
                var threads = result[1] as List<UnifiedThread>;

                var notificationCount = notifications.Count;
                var threadCount = threads.Count;

                var notificationCountSummary = new NotificationCountSummary();
                notificationCountSummary.Summary = new Dictionary<string, int>();

                // check if we want to filter out the message notifications
                if (hasMessageTile == true)
                {
                    notificationCountSummary.Summary.Add(SummaryMessages, threadCount);
                }
                else
                {
                    // Without a message tile, unseen threads are folded into the general count
                    // instead of getting their own key.
                    notificationCount = notificationCount + threadCount;
                }

                // ContainsKey skips repeated ids, so Add cannot throw on duplicates. For example,
                // ids [42, 42] produce a single "42" entry.
                foreach (var idToGroupBy  in objectIdToGroupBy)
                {
                    var idKey = idToGroupBy.ToString();

                    if (notificationCountSummary.Summary.ContainsKey(idKey) == false)
                    {
                        // Matching is by string, comparing each notification's ObjectId to the
                        // decimal text of the long id. An id with no matching notifications gets a
                        // count of 0.
                        var notificationForIdToGroupBy = notifications.Count(n => n.ObjectId == idKey);

                        notificationCountSummary.Summary.Add(idKey, notificationForIdToGroupBy);
                    }
                }

                // handle the general count
                if (notificationCountSummary.Summary.ContainsKey(SummaryGeneralCount))
                {
                    notificationCountSummary.Summary[SummaryGeneralCount] = notificationCount;
                }
                else
                {
                    notificationCountSummary.Summary.Add(SummaryGeneralCount, notificationCount);
                }

                return notificationCountSummary;
            }
            catch (WebException exception)
            {
                // Web failures are logged according to their message and then fall through to the
                // final null.
                HandleWebException(exception);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // The logged-out case is logged with false and returns null. Any other
                // InvalidOperationException is logged with true and also ends in null.
                if (invalidOperationException.Message.StartsWith("Ignored query attempt while logged out"))
                {
                    Log.LogPushNotificationException(invalidOperationException, false);
                    return null;
                }

                Log.LogPushNotificationException(invalidOperationException, true);
            }
            catch (Exception exception)
            {
                Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// Resolves the sender in one of two ways. With a blank senderId the user is found from the
        /// notification via FQL. Otherwise the Graph API picture, cover and name are copied into a
        /// new User. Returns null when nothing is found or on error.
        /// </summary>
        public async Task<User> SenderDetails(string senderId, string notificationId)
        {
            try
            {
                List<FqlMultiQueryInfo> userQuery = null;
                User localUser = null;
                if (string.IsNullOrWhiteSpace(senderId))
                {
                    userQuery = FqlQueries.GetUserPictureFromNotification(notificationId).ToList();

                    var users = await FacebookData.Current.Multiquery(userQuery);

                    if (users != null && users.Count > 0)
                    {
                        // Takes the first user of the first result list, or null when that list is
                        // empty.
                        localUser = ((List<User>)users[0]).FirstOrDefault();
                    }
                }
                else
                {
                    var usersFromGraphApi = await GetUserPictureFromGraphApi(senderId);

                    if (usersFromGraphApi != null)
                    {
                        // Only UserId, Name, PictureSquare and CoverPicture are set, and the other
                        // members keep their defaults.
                        localUser = new User();
                        localUser.UserId = senderId;
                        localUser.Name = usersFromGraphApi.Name;
                        // The picture URL is copied only when both Picture and its Data exist. The
                        // cover is guarded the same way, so a missing part leaves that member
                        // unset.
                        if (usersFromGraphApi.Picture != null && usersFromGraphApi.Picture.Data != null)
                        {
                            localUser.PictureSquare = usersFromGraphApi.Picture.Data.PictureUrl;
                        }
                        if (usersFromGraphApi.Cover != null)
                        {
                            localUser.CoverPicture = new Cover()
                            {
                                Source = usersFromGraphApi.Cover.PictureUrl
                            };
                        }
                    }
                }

                return localUser;
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
            }
            catch (Exception exception)
            {
                Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// Fetches the photo's source from the Graph API first, then the sender. If no photo comes
        /// back, null is returned before any sender lookup. The returned Photo has only FqlSrc set.
        /// </summary>
        public async Task<BasicPhotoDetailsResult> BasicPhotoDetailsFromObjectId(string objectId, string notificationId, string senderId)
        {
            try
            {
                var objectPhotoQuery = await GetPhotosFromGraph(objectId);

                if (objectPhotoQuery == null)
                {
                    return null;
                }

                var photo = objectPhotoQuery;
                // SenderDetails catches its own errors and returns null, so a failed sender lookup
                // still gives a result, with Sender null.
                var sender = await SenderDetails(senderId, notificationId);
                return new BasicPhotoDetailsResult { Photo = new Photo { FqlSrc = photo.Source }, Sender = sender };
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
            }
            catch (Exception exception)
            {
                Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// Requests only the from.id and source fields of the node. For example, Id "123" gives
        /// "/123?fields=from.id,source".
        /// </summary>
        private Task<GraphApiBasicPhoto> GetPhotosFromGraph(string Id)
        {
            TaskCompletionSource<GraphApiBasicPhoto> taskCompletionSource =
                new TaskCompletionSource<GraphApiBasicPhoto>();

            string fields = "fields=from.id,source";
            FacebookData.Current.GraphGet<GraphApiBasicPhoto>(string.Format("/{0}?{1}", Id, fields),
                taskCompletionSource);

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Sender picture queries come first and picture detail queries after them in a single
        /// multiquery. The code then reads result[0] as users and result[1] as photos.
        /// </summary>
        public async Task<BasicPhotoDetailsResult> BasicPhotoDetailsFromPhotoId(string photoId, string senderId)
        {
            try
            {
                var photoQuery = FqlQueries.GetUserPicture(senderId);
                photoQuery.AddRange(FqlQueries.GetPictureDetails(photoId));

                var photoResult = await FacebookData.Current.Multiquery(photoQuery);

                // FirstOrDefault gives null when a list has no rows. A cast of the wrong type
                // throws and is caught and logged below.
                var sender = ((List<User>)photoResult[0]).FirstOrDefault();
                var photo = ((List<Photo>)photoResult[1]).FirstOrDefault();
                return new BasicPhotoDetailsResult { Photo = photo, Sender = sender };
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
            }
            catch (Exception exception)
            {
                Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// Fetches the sender first, then the post's multiquery. At least five result lists are
        /// needed, otherwise null is returned. The post is returned only when its owner is
        /// senderId; for any other owner LastPost is null and only the sender comes back.
        /// </summary>
        public async Task<BasicPostDetails> BasicPostDetails(string objectId, string senderId, string notificationId)
        {
            try
            {
                // get the sender
                var sender = await SenderDetails(senderId, notificationId);

                // get the post info
                var postQuery = FqlQueries.GetPost(objectId);

                var result = await FacebookData.Current.Multiquery(postQuery);

                // With fewer than five results, control falls through to the final return null,
                // even though the sender was already fetched.
                if (result.Count >= 5)
                {
                    var posts = result[0] as List<Post>;
                    var users = result[1] as List<User>;
                    var photoSources = result[2] as List<PhotoSource>;
                    var places = result[3] as List<Place>;
                    var loggedInUser = result[4] as List<User>;

                    // An empty or missing post list or user list also ends in null.
                    if (posts != null && posts.Count > 0 && users != null && users.Count > 0)
                    {
                        Post post = posts[0];
                        User owners = users[0];

                        // no comments will be returned, only post if the owners' is the one we want
                        if (owners.UserId == senderId)
                        {
                            // Fills the post from its owner and the extra result lists, using the
                            // StreamSecondary feed type.
                            PostHelper.FillOutPost(post, owners, null, loggedInUser, places, photoSources, FeedType.StreamSecondary, string.Empty, true, false, false);
                            if (sender != null)
                            {
                                // When a sender was found, its cover and square picture replace
                                // the author's, even if the sender's values are null.
                                post.Author.CoverPicture = sender.CoverPicture;
                                post.Author.PictureSquare = sender.PictureSquare;
                            }

                            return new BasicPostDetails { LastPost = post, Sender = sender };
                        }

                        return new BasicPostDetails { LastPost = null, Sender = sender };
                    }
                }
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
            }
            catch (Exception exception)
            {
                Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// Builds one multiquery of sender, group and the two newest group feed items. The results
        /// are consumed by position, removing each leading entry once it has been read.
        /// </summary>
        public async Task<BasicGroupDetailsResult> BasicGroupDetails(string groupId, string userId, string senderId, string notificationId)
        {
            try
            {
                var groupQuery = new List<FqlMultiQueryInfo>();

                // get the sender picture
                if (string.IsNullOrWhiteSpace(senderId))
                {
                    // The sender query is chosen the same way as in SenderDetails: it is based on
                    // the notification when senderId is blank.
                    groupQuery.AddRange(FqlQueries.GetUserPictureFromNotification(notificationId));
                }
                else
                {
                    groupQuery.AddRange(FqlQueries.GetUserPicture(senderId));
                }

                // get the group details
                groupQuery.Add(new FqlMultiQueryInfo { Key = "Group", Query = FqlQueries.GetGroup(groupId), Type = typeof(List<Group>) });

                // get the latest post
                groupQuery.AddRange(FqlQueries.GetFeed(FeedType.GroupWall, groupId, 2, string.Empty, true, false));

                // The result order follows the query order: sender, then group, then the feed
                // entries.
                var result = await FacebookData.Current.Multiquery(groupQuery);

                // get the sender
                var sender = (result[0] as List<User>).FirstOrDefault();
                // Removing index 0 shifts the group list to index 0, and the second removal leaves
                // only the feed. For example, [users, groups, f1, f2] becomes [groups, f1, f2] and
                // then [f1, f2].
                result.RemoveAt(0);

                // get the group details
                var group = (result[0] as List<Group>).FirstOrDefault();
                result.RemoveAt(0);

                // get the wall post and set the group
                Post groupWall = null;
                try
                {
                    // A failure while joining the feed is logged and not rethrown, so the group
                    // and sender are still returned, with LastPost null.
                    groupWall = FeedHelper.JoinQueryResults(result, FeedType.GroupWall, userId, true, false).FirstOrDefault();
                }
                catch (Exception e)
                {
                    Log.Write("Problem loading group post: " + e);
                }

                // The group and sender may be null when their queries returned no rows.
                return new BasicGroupDetailsResult { Group = group, LastPost = groupWall, Sender = sender };
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
            }
            catch (Exception exception)
            {
                Facebook.Services.Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// A blank threadId returns null before any query runs. Otherwise the unseen-thread query
        /// and the thread's events go out together. The first result gives the unseen count, and
        /// the rest go to HandleFqlReadResponse.
        /// </summary>
        public async Task<BasicMessageDetailsResult> BasicMessageDetails(string threadId, string senderId, string userId)
        {
            if (string.IsNullOrWhiteSpace(threadId))
                return null;

            try
            {
                // take care of the update unseen count so the third party app won't complain about any old ones
                var updateUnseenCountQuery = FqlQueries.GetUnseenMessagesQuery();

                // get the unseen count also, because we have the "Also sent to you message" detail showing that.
                var query = FqlQueries.GetUnifiedThreadEventsNow(threadId);
                // The unseen query list goes first, so result[0] is the unseen thread list that is
                // counted below.
                updateUnseenCountQuery.AddRange(query);

                // A null or empty result skips all processing and returns null.
                var result = await FacebookData.Current.Multiquery(updateUnseenCountQuery);

                if (result != null && result.Any())
                {
                    // get the number of threads unseen
                    var unseenCount = (result[0] as List<UnifiedThread>).Count;

                    // remove that result
                    result.RemoveAt(0);

                    User loggedInUser = null;
                    List<UnifiedMessage> unifiedMessages = null;
                    List<UnifiedThreadAction> threadActions = null;
                    UnifiedThread requestedThread = null;

                    // Must run after the unseen entry is removed, because the helper reads indexes
                    // 0 and 1 as messages and thread actions.
                    HandleFqlReadResponse(result, out unifiedMessages, out threadActions, out requestedThread);

                    // get the user picture
                    var message = unifiedMessages != null ? unifiedMessages.FirstOrDefault() : null;

                    // The user lookup runs only when the first message has a sender with a
                    // non-blank id. Otherwise Sender stays null in the result.
                    if (message != null && message.Sender != null && !string.IsNullOrWhiteSpace(message.Sender.Id))
                    {
                        var userQuery = FqlQueries.GetUserPicture(message.Sender.Id);
                        // This is a second round trip, made only after the message is known,
                        // because the sender's id comes from it.
                        var user = await FacebookData.Current.Multiquery(userQuery);

                        if (user != null && user.Any())
                        {
                            loggedInUser = (user[0] as List<User>).FirstOrDefault();

                            if (loggedInUser != null)
                            {
                                // update the name, because we can't be sure this one is aggregated
                                loggedInUser.Name = message.Sender.Name;

                                // update the picture
                                if (message.Sender.ThumbnailUri != null)
                                {
                                    // The message's own thumbnail, when present, replaces the
                                    // picture from the user query.
                                    loggedInUser.PictureSquare = message.Sender.ThumbnailUri.ToString();
                                }
                            }
                        }
                    }

                    // Sender is the user looked up for the first message's sender id, carrying
                    // that message's name and thumbnail.
                    var threadResult = new BasicMessageDetailsResult
                    {
                        Sender = loggedInUser,
                        UnifiedMessage = message,
                        UnseenCount = unseenCount
                    };

                    return threadResult;
                }
            }
            catch (WebException exception)
            {
                HandleWebException(exception);
            }
            catch (Exception exception)
            {
                Log.LogPushNotificationException(exception);
            }

            return null;
        }

        /// <summary>
        /// Wraps a Graph API request for a user's picture, cover and name. For example, senderId
        /// "7" gives "/7?fields=picture,cover,name".
        /// </summary>
        private static Task<GraphApiUserPictureAndCover> GetUserPictureFromGraphApi(string senderId)
        {
            TaskCompletionSource<GraphApiUserPictureAndCover> taskCompletionSource =
                new TaskCompletionSource<GraphApiUserPictureAndCover>();

            string fields = "picture,cover,name";
            FacebookData.Current.GraphGet<GraphApiUserPictureAndCover>(string.Format("/{0}?fields={1}", senderId, fields),
                taskCompletionSource);

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Classifies failures by substrings of the exception message. The two known texts get
        /// short immediate log lines with different suffixes, and anything else is logged in full.
        /// Nothing is rethrown, so callers go on to return null.
        /// </summary>
        private static void HandleWebException(WebException webException)
        {
            // we can't say for sure if there is a lack of connection
            // because the english words change on every phone depending
            // on it's languages, but one sure thing is that it will not
            // contain the name of the web exception (hopefully).
            if (webException.Message.Contains("The remote server returned an error: NotFound"))
            {
                Log.LogImmediateMessage("server seems to be unavailable or no connection - NF");
            }
            else if (webException.Message.Contains("Exception of type 'System.Net.WebException' was thrown"))
            {
                Log.LogImmediateMessage("server seems to be unavailable or no connection - SNWe");
            }
            else
            {
                Log.LogPushNotificationException(webException);
            }
        }

        /// <summary>
        /// Reads the first two entries by position as messages and thread actions. The explicit
        /// casts throw when the types differ, and the indexing throws when fewer than two entries
        /// exist. requestedThread is always set to null.
        /// </summary>
        private void HandleFqlReadResponse(List<object> results, out List<UnifiedMessage> messages, out List<UnifiedThreadAction> threadActions, out UnifiedThread requestedThread)
        {
            messages = (List<UnifiedMessage>)results[0];
            threadActions = (List<UnifiedThreadAction>)results[1];
            requestedThread = null;
        }
    }
}
