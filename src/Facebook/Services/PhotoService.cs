/*
 * Builds FQL multiquery batches for a photo's tags, caption, comments and likes. Each loader runs
 * its batch through FacebookData.Current.Multiquery on a background task and blocks that thread on
 * an AutoResetEvent until the callback fires, then returns the filled PhotoInformation or Photo.
 * Results are read by position, so the order of entries in each query list must match the casts in
 * the loader that uses it. The posting methods send like, unlike and comment requests and pass the
 * outcome to OnUpdateComplete, which logs failures and queues the caller's callback on the UI
 * dispatcher. Two enums list app bar buttons and menu items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Api;
using Facebook.Data;
using Facebook.Models;
using Facebook.Utils;

namespace Facebook.Services
{
    /// <summary>
    /// Holds no fields. Each loader creates its own PhotoInformation and AutoResetEvent, so
    /// concurrent calls share nothing but FacebookData.Current.
    /// </summary>
    public class PhotoService
    {
        #region Loading

        /// <summary>
        /// Multiqueries for the photo tags and the photo's comment and like info.
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        /// <returns></returns>
        public static List<FqlMultiQueryInfo> GetTagAndPhotoInfo(string photoId)
        {
            // Selects tags by pid, which a subquery finds from the photo's object_id.
            string qryTagInfo = string.Format("SELECT subject, text, xcoord, ycoord FROM photo_tag WHERE pid in (SELECT pid FROM photo WHERE object_id = {0})", photoId);
            string qryPhoto = string.Format("SELECT comment_info,like_info FROM photo WHERE object_id = '{0}'", photoId);

            // LoadTagAndPhoto reads results[0] as the tags and results[1] as the photo, so this
            // order must be kept.
            return new List<FqlMultiQueryInfo>()
                {
                    new FqlMultiQueryInfo() { Key = "Tags", Query = qryTagInfo , Type = typeof(List<Tag>)},
                    new FqlMultiQueryInfo() { Key = "PhotoInfo", Query = qryPhoto , Type = typeof(List<Photo>)},
                };
        }

        /// <summary>
        /// Multiqueries for the caption and comments
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        /// <returns></returns>
        public static List<FqlMultiQueryInfo> GetCaptionAndCommentInformation(string photoId)
        {
            // Holds a single query, which LoadCaptionAndCommentDetails reads as results[0].
            List<FqlMultiQueryInfo> queries = new List<FqlMultiQueryInfo>();

            string showInformation = string.Format("SELECT pid, object_id, caption, caption_tags, comment_info FROM photo WHERE object_id={0}", photoId);

            queries.Add(new FqlMultiQueryInfo() { Key = "PhotosAux", Query = showInformation, Type = typeof(List<Photo>) });
            return queries;
        }

        /// <summary>
        /// Multiqueries for comment & like data
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        /// <returns></returns>
        public static List<FqlMultiQueryInfo> GetCommentAndLikesInfo(string photoId)
        {
            // Takes the newest 100 comments by time descending. LoadCommentsAndLikes reverses
            // them, so comments with times 300, 200 and 100 are shown as 100, 200, 300.
            string qryPhotoComments = String.Format("SELECT object_id,fromid,time,text,id,post_fbid,can_like,user_likes,text_tags FROM comment WHERE object_id = '{0}' ORDER BY time DESC LIMIT 100", photoId);
            // The subquery refers to the earlier query through its "#Comments" key, so the
            // Comments entry must keep that key. It yields one profile for each fromid.
            string qryUserNamesSubquery = GetUserNameSubquery("fromid", "#Comments");

            string qryLikes = string.Format("SELECT id, name, pic_square, type FROM profile WHERE id IN (SELECT user_id FROM like WHERE object_id = {0} )", photoId);

            // Finds likes whose object is one of the comments, matched through each comment's
            // post_fbid.
            string qryCommentLikes = string.Format("SELECT object_id,post_id,user_id,object_type FROM like WHERE object_id IN (SELECT post_fbid from #Comments)");
            string qryUserCommentLikesSubquery = GetUserNameSubquery("user_id", "#CommentLikes");

            // LoadCommentsAndLikes casts results[0] to results[4] in this exact order.
            return new List<FqlMultiQueryInfo>() 
                {
                    new FqlMultiQueryInfo() { Key = "Comments", Query = qryPhotoComments , Type = typeof(List<Comment>)},
                    new FqlMultiQueryInfo() { Key = "UserNames", Query = qryUserNamesSubquery , Type = typeof(List<User>)},
                    new FqlMultiQueryInfo() { Key = "Likes", Query = qryLikes , Type = typeof(List<User>)},
                    new FqlMultiQueryInfo() { Key = "CommentLikes", Query = qryCommentLikes , Type = typeof(List<Like>)},
                    new FqlMultiQueryInfo() { Key = "CommentLikeUsers", Query = qryUserCommentLikesSubquery , Type = typeof(List<User>)},
                };
        }

        /// <summary>
        /// Loads only the tags and the photo's like and comment counts. Comments and Likes are set
        /// to null, so the result carries none of them.
        /// </summary>
        public Task<PhotoInformation> LoadTagAndPhoto(bool isRefresh, string photoId, string loggedInUserId, bool reloadComments, bool reloadLikes, bool isObjectId = true)
        {
            PhotoInformation info = new PhotoInformation();
            return Task.Factory.StartNew(() =>
            {
                // The task thread waits on this event until the callback sets it. Set is called
                // after both the success and the error branch, so the task always returns once the
                // callback runs.
                AutoResetEvent resetEvent = new AutoResetEvent(false);
                //Read the photo tag information
                FacebookData.Current.Multiquery(GetTagAndPhotoInfo(photoId), (results, error) =>
                {
                    if (error == null)
                    {
                        try
                        {
                            // A cast that fails is caught and logged. In that case info comes back
                            // with Tags still unset.
                            List<Tag> tags = (List<Tag>)results[0];
                            Photo photo = ((List<Photo>)results[1]).FirstOrDefault();
                            info.Tags = new ObservableCollection<Tag>(tags);
                            info.Comments = null;
                            info.Likes = null;

                            // photo is null when the query returns no row. LikeInfo and
                            // CommentInfo then keep their defaults.
                            if (photo != null)
                            {
                                info.LikeInfo = photo.LikeInfo;
                                info.CommentInfo = photo.CommentInfo;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                        }
                    }
                    else
                    {
                        Log.Write(error.ToString());
                    }
                    resetEvent.Set();
                });
                resetEvent.WaitOne();
                // Errors are only logged here. DataLoadFailed is never set, so the caller receives
                // whatever fields were filled before the failure.
                return info;
            }
            );
        }

        /// <summary>
        /// Loads the comments and likes for the photo.
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        /// <param name="photoOwnerId">The photo owner id.</param>
        /// <returns></returns>
        public Task<PhotoInformation> LoadCommentsAndLikes(string photoId, string photoOwnerId)
        {
            PhotoInformation info = new PhotoInformation();

            return Task.Factory.StartNew(() =>
            {
                AutoResetEvent resetEvent = new AutoResetEvent(false);
                // Starts false. Either a thrown exception or an error from the query sets it to
                // true, so callers can tell an empty result from a failed one.
                info.DataLoadFailed = false;
                FacebookData.Current.Multiquery(GetCommentAndLikesInfo(photoId), (results, error) =>
                {
                    if (error == null)
                    {
                        try
                        {
                            List<Comment> comments = (List<Comment>)results[0];
                            List<User> commentUsers = (List<User>)results[1];

                            // Profiles of the people who liked the photo itself. Each one becomes
                            // a new Like through FillOutLikes.
                            List<User> usersponsored = (List<User>)results[2];

                            List<Like> commentLikes = (List<Like>)results[3];
                            List<User> commentLikeUsers = (List<User>)results[4];

                            // Reversing gives oldest-first order. SelectMany pairs each comment
                            // with every user whose UserId equals From.Id. A comment with no
                            // matching profile is dropped, and a comment whose From is null
                            // throws, which the catch turns into DataLoadFailed.
                            comments.Reverse();

                            //Handle the comments on the picture
                            info.Comments = new ObservableCollection<Comment>(comments.SelectMany(
                                    c => commentUsers.Where(cu => cu.UserId == c.From.Id),
                                    (c, cu) => FillComment(c, cu, commentLikes, commentLikeUsers, photoOwnerId)));

                            //get the list of users
                            info.Likes = new ObservableCollection<Like>(usersponsored.Select(l => FillOutLikes(new Like(), l)));
                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                            info.DataLoadFailed = true;
                        }
                    }
                    else
                    {
                        Log.Write(error.ToString());
                        info.DataLoadFailed = true;
                    }
                    resetEvent.Set();
                });
                resetEvent.WaitOne();
                return info;
            });
        }

        /// <summary>
        /// Loads the caption and comment details.
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        public Task<Photo> LoadCaptionAndCommentDetails(string photoId)
        {
            // Stays null if the query fails, throws, or finds no row, so callers must handle a
            // null result.
            Photo auxilaryPhotoInformation = null;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The outer catch swallows anything thrown by the Multiquery call itself. That
                    // jump skips WaitOne, and the task returns null.
                    AutoResetEvent resetEvent = new AutoResetEvent(false);
                    FacebookData.Current.Multiquery(GetCaptionAndCommentInformation(photoId), (results, error) =>
                    {
                        if (error == null)
                        {
                            try
                            {
                                List<Photo> photosInfos = (List<Photo>)results[0];
                                auxilaryPhotoInformation = (photosInfos).FirstOrDefault();
                            }
                            catch (Exception exception)
                            {
                                Log.Write(exception.Message);
                            }
                        }
                        else
                        {
                            Log.Write(error.Message);
                        }
                        resetEvent.Set();
                    });
                    resetEvent.WaitOne();
                }
                catch (Exception)
                {
                }
                return auxilaryPhotoInformation;
            });
        }

        /// <summary>
        /// Loads the photo.
        /// </summary>
        /// <param name="photoId">The photo id.</param>
        /// <returns></returns>
        public Task<PhotoInformation> LoadPhoto(bool isRefresh, string photoId, string loggedInUserId, bool reloadComments, bool reloadLikes, bool isObjectId = true)
        {
            // Loads comments, likes, tags and counts in one batch, unlike the separate loaders
            // above.
            PhotoInformation info = new PhotoInformation();
            return Task.Factory.StartNew(() =>
            {
                AutoResetEvent resetEvent = new AutoResetEvent(false);
                //Read the comments, likes and tags, then the photo's comment and like info
                var queries = Facebook.Helpers.FqlQueries.GetPhotoInfo(photoId);
                // Added last, so it is read as results[6]. It also selects owner, whose value
                // becomes PostOwnerId on each comment. The photoId is passed through
                // EscapeFqlString here.
                queries.Add(new FqlMultiQueryInfo() { Key = "PhotoInfo", Query = string.Format("SELECT owner,comment_info,like_info FROM photo WHERE object_id = '{0}'", Facebook.Helpers.FqlQueries.EscapeFqlString(photoId)), Type = typeof(List<Photo>) });
                FacebookData.Current.Multiquery(queries, (results, error) =>
                {
                    if (error == null)
                    {
                        try
                        {
                            List<Comment> comments = (List<Comment>)results[0];
                            List<User> commentUsers = (List<User>)results[1];
                            List<User> likedUsers = (List<User>)results[2];
                            // The casts assume GetPhotoInfo returns comments, comment users, liked
                            // users, tags, comment likes and comment-like users at indices 0 to 5.
                            // Index 3 is read as tags further down.
                            List<Like> commentLikes = (List<Like>)results[4];
                            List<User> commentLikeUsers = (List<User>)results[5];
                            Photo photo = ((List<Photo>)results[6]).FirstOrDefault();
                            // An empty owner id is used when the photo row is missing. Comments
                            // are not reversed here and keep the query's order.
                            string ownerId = photo == null ? string.Empty : photo.FqlOwner;

                            //Handle the comments on the picture
                            info.Comments = new ObservableCollection<Comment>(comments.SelectMany(
                                    c => commentUsers.Where(cu => cu.UserId == c.From.Id),
                                    (c, cu) => FillComment(c, cu, commentLikes, commentLikeUsers, ownerId)));

                            //get the list of users
                            info.Likes = new ObservableCollection<Like>(
                                            likedUsers.Select(l => FillOutLikes(new Like(), l)));

                            info.Tags = new ObservableCollection<Tag>((List<Tag>)results[3]);
                            if (photo != null)
                            {
                                info.LikeInfo = photo.LikeInfo;
                                info.CommentInfo = photo.CommentInfo;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                        }
                    }
                    else
                    {
                        Log.Write(error.ToString());
                    }
                    resetEvent.Set();
                });
                resetEvent.WaitOne();
                return info;
            });
        }
        #endregion

        #region Posting

        /// <summary>
        /// Changes the like.
        /// </summary>
        /// <param name="onComplete">The on complete.</param>
        /// <param name="photoId">The photo id.</param>
        /// <param name="removeLike">if set to <c>true</c> [remove like].</param>
        public void ChangeLike(Action<bool, bool> onComplete, string photoId, bool removeLike)
        {
            // Calls the REST method photos.removeLike or photos.addLike, both with the id as pid.
            // The BooleanResponse overload of OnUpdateComplete handles the result and always
            // passes false as the callback's second argument.
            if (removeLike)
            {
                FacebookData.Current.Post<BooleanResponse>("photos.removeLike", new Dictionary<string, string> { { "pid", photoId } }, (r, e, h) => OnUpdateComplete(r, e, h, onComplete));
            }
            else
            {
                FacebookData.Current.Post<BooleanResponse>("photos.addLike",
                    new Dictionary<string, string> { { "pid", photoId } }, (r, e, h) => OnUpdateComplete(r, e, h, onComplete));
            }
        }

        /// <summary>
        /// Changes the comment like.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="callback">The callback.</param>
        public void ChangeCommentLike(Comment comment, Action<bool, bool> callback)
        {
            // The current UserLikes value chooses between DELETE and POST on "{id}/likes". The
            // comment object itself is not changed here.
            if (comment.UserLikes)
            {
                FacebookData.Current.Delete<BooleanResponse>(comment.Id + "/likes", (r, e, h) => OnUpdateComplete(r, e, h, callback));
            }
            else
            {
                FacebookData.Current.Post<BooleanResponse>(comment.Id + "/likes", (r, e, h) => OnUpdateComplete(r, e, h, callback));
            }
        }

        /// <summary>
        /// Posts the new comment for the specified post id.
        /// </summary>
        /// <param name="newComment">The new comment.</param>
        /// <param name="postId">The post id.</param>
        /// <param name="callback">The callback.</param>
        public void PublishComment(string newComment, string postId, Action<bool, bool> callback)
        {
            // Normalizes line endings, so "a\r\nb\rc" becomes "a\nb\nc". Replacing "\r\n" first
            // matters: replacing lone "\r" first would turn each "\r\n" into "\n\n".
            var messageString = newComment.Replace("\r\n", "\n").Replace("\r", "\n");
            // Success means a non-null Comment came back. The bool overload of OnUpdateComplete
            // passes the handled-error flag through to the callback.
            FacebookData.Current.Post<Comment>(postId + "/comments", new Dictionary<string, string> { { "message", messageString } }, (c, e, h) => OnUpdateComplete(c != null, e, h, callback));
        }
        #endregion

        #region Supporting methods

        /// <summary>
        /// Fills the comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="commentUser">The comment user.</param>
        /// <param name="likes">The likes.</param>
        /// <param name="likedUsers">The liked users.</param>
        /// <param name="photoOwnerId">The photo owner id.</param>
        /// <returns></returns>
        public Comment FillComment(Comment comment, User commentUser, List<Like> likes, List<User> likedUsers, string photoOwnerId)
        {
            // Mutates and returns the same comment, so comment.From must be non-null.
            comment.From.Name = commentUser.Name;
            comment.From.Type = commentUser.Type;
            comment.UserThumbnailUri = commentUser.UserThumbnailUri;

            //Add the likes
            List<Like> commentLikes = likes.Join(likedUsers, l => l.UserId, lu => lu.UserId, (l, lu) => new { l, lu })
                 .Where(c => c.l.ObjectId == comment.CommentId)
                 .Select(c => FillOutLikes(c.l, c.lu)).ToList();

            comment.Likes = commentLikes;
            comment.LikeCount = commentLikes.Count;
            comment.PostOwnerId = photoOwnerId;
            return comment;
        }

        /// <summary>
        /// Fills the out likes.
        /// </summary>
        /// <param name="like">The like.</param>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public Like FillOutLikes(Like like, User user)
        {
            // Replaces any existing From with a new Item built from the user's id, name and type.
            like.From = new Item
            {
                Id = user.UserId,
                Name = user.Name,
                Type = user.Type
            };
            like.UserThumbnailUri = user.UserThumbnailUri;
            return like;
        }

        /// <summary>
        /// Success requires a true response and no error. Any other case becomes false and logs the
        /// error if there is one. BeginInvoke queues the callback on the UI thread, so it runs
        /// after this method returns.
        /// </summary>
        private static void OnUpdateComplete(bool response, Exception error, bool handledError, Action<bool, bool> uiCallback)
        {
            if (response && error == null)
            {
            }
            else
            {
                response = false;
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
            }

            // update UI 
            Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(response, handledError));
        }

        /// <summary>
        /// Calls uiCallback only on a true result, and on the calling thread rather than the
        /// dispatcher. On failure the callback is never invoked.
        /// </summary>
        private static void OnUpdateComplete(BooleanResponse response, Exception error, Action uiCallback)
        {
            if (response != null && response.Result)
            {
                uiCallback();
            }
            else if (error != null)
            {
                Log.Write(error.ToString());
            }
        }

        /// <summary>
        /// A null response or any error gives false. The callback's second argument is always false
        /// here, whatever h holds.
        /// </summary>
        private static void OnUpdateComplete(BooleanResponse response, Exception error, bool h, Action<bool, bool> uiCallback)
        {
            bool success;
            if ((error == null) && (response != null))
            {
                success = response.Result;
            }
            else
            {
                success = false;
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
            }

            // update UI 
            Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(success, false));
        }

        /// <summary>
        /// GetUserNameSubquery("fromid", "#Comments") gives "SELECT id, name, pic_square, type from
        /// profile where id in (SELECT fromid from #Comments)".
        /// </summary>
        private static string GetUserNameSubquery(string field, string queryName)
        {
            return string.Format("SELECT id, name, pic_square, type from profile where id in (SELECT {0} from {1})", field, queryName);
        }
        #endregion
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order. Inserting a member in the middle
    /// shifts the value of every later one.
    /// </summary>
    public enum AppBarButtons
    {
        /// <summary>
        /// The new post   
        /// </summary>
        NewPost,

        /// <summary>
        /// The add
        /// </summary>
        Add,

        /// <summary>
        /// The edit
        /// </summary>
        Edit,

        /// <summary>
        /// The post
        /// </summary>
        Post,

        /// <summary>
        /// Refresh has the value 4, following NewPost, Add, Edit and Post.
        /// </summary>
        Refresh,

        Comments,

        RsvpAttending,

        RsvpMaybe,

        RsvpDeclined,

        Delete,

        Search,

        Like,

        Unlike,

        GoForward,

        OpenInIe,

        Accept,

        /// <summary>
        /// Fires when user cancels an action
        /// </summary>
        Cancel,

        AddPhoto,

        CapturePhoto,

        Next,

        Save,

        Previous,

        New,

        SwitchMessage,

        Send,

        /// <summary>
        ///Location Checkin 
        /// </summary>
        Checkin,

        /// <summary>
        /// New Private Message
        /// </summary>
        NewMessage,

        /// <summary>
        /// Pin To Start command for Page Profile
        /// </summary>
        PinToStart,

        /// <summary>
        /// Filters the news feed.
        /// </summary>
        Filter,

        /// <summary>
        /// Add a friend.
        /// </summary>
        AddFriend,

        /// <summary>
        /// Accepts a friend request.
        /// </summary>
        AcceptFriendRequest,

        /// <summary>
        /// Ignores a friend request.
        /// </summary>
        IgnoreFriendRequest,

        /// <summary>
        /// Finds friends.
        /// </summary>
        AddFriends,

        /// <summary>
        /// Add a place.
        /// </summary>
        AddPlace,

        /// <summary>
        /// Subscribes to thread notifications.
        /// </summary>
        SubscribeFriendsToThread,

        /// <summary>
        /// Unfriends a friend.
        /// </summary>
        RemoveFriend,

        /// <summary>
        /// Write and publish a new status post.
        /// </summary>
        WritePost,

        /// <summary>
        /// Share the current photo.
        /// </summary>
        SharePhoto,

        /// <summary>
        /// Selects the current location in check-in
        /// </summary>
        CurrentLocation,

        /// <summary>
        /// Selects the place's location.
        /// </summary>
        PlaceLocation,

        /// <summary>
        /// Get directions to place's location.
        /// </summary>
        Directions,
    }

    /// <summary>
    /// Indicies for app bar menu items.
    /// </summary>
    public enum AppBarMenuItems
    {
        /// <summary>
        /// ShowTags has the value 0, and each later member is one more.
        /// </summary>
        ShowTags,
        DeletePhoto,
        MakeProfilePicture,
        GoForward,
        OpenInIe,
        Poke,
        Refresh,
        TagPhoto,
        GoOnline,
        GoOffline,
        PinToStart,
        Settings,
        Logout,
        Privacy,
        WithPeople,
        ChangeBannerImage,
        Filter,
        UnsubscribeFromThread,
        DeleteThread,
        MoveThreadToArchive,
        MarkThreadAsUnread,
        SetLockScreenImage,
        FindPeers,
        SubscribeToThread,
        Unfriend,
        Unlike,
        SavePhoto,
        /// <summary>
        /// SharePhoto is the 28th member, so its value is 27.
        /// </summary>
        SharePhoto,
    }
}
