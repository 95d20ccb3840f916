/*
 * Lets the user reshare an existing post with an optional message and privacy setting. The
 * constructor rejects a blank post id, starts loading the user's privacy options, and requests the
 * post's data; Post is filled in and announced later, when that query returns. Share sends the
 * post to the "sharedposts" edge of the post. On success the feed cache selected by FeedType and
 * UserId is cleared, and the caller always gets the exception or null.
 */
using Facebook.Api;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;

namespace Facebook.ViewModels
{
    public class SharePostVm : ViewModelBase
    {
        public SharePostVm(string postId)
        {
            // A null, empty or whitespace-only id throws before any loading starts.
            if (string.IsNullOrWhiteSpace(postId))
            {
                throw new ArgumentException("Invalid Post Id", "PostId");
            }

            // get post id
            this.PostId = postId;

            // get privacy
            if (this.PrivacyVm == null)
                this.PrivacyVm = new PrivacySettingsVm();

            this.PrivacyVm.UserId = this.LoggedInUserId;
            // Privacy options load asynchronously; GetPrivacy reads whatever is selected when
            // Share is called.
            this.PrivacyVm.Load(false);

            // build post
            this.GetPost();

            // set defaults
            this.Watermark = StringLibrary.LabelStatusMessageWatermarkFriend;
        }

        /// <summary>
        /// FeedType and UserId are used only to build the feed cache key cleared after a successful
        /// share, so the caller must set both before sharing.
        /// </summary>
        public FeedType FeedType { get; set; }

        public string Message { get; set; }

        public Post Post { get; set; }

        public string PostId { get; set; }

        public PrivacySettingsVm PrivacyVm { get; set; }

        public string UserId { get; set; }

        public string Watermark { get; set; }

        public void Share(Action<Exception> onComplete)
        {
            // The "privacy" parameter is added only when GetPrivacy produced JSON. With no
            // selection the post is sent with just the message.
            var parameters = new Dictionary<string, string> { { "message", this.Message } };

            var privacyJson = this.GetPrivacy();

            if (!String.IsNullOrEmpty(privacyJson))
            {
                parameters.Add("privacy", privacyJson);
            }

            // share post to current feed
            FacebookData.Current.Post<Post>(this.PostId + "/sharedposts",
                                            parameters,
                                            (result, exception, errorHandled) => this.OnShareComplete(result, exception, errorHandled, onComplete));
        }

        public override void UnwireEventHandlers()
        {
        }

        private Post FillOutPost(Post post,
                                 User user,
                                 List<PhotoSource> images,
                                 List<Place> places,
                                 List<User> taggedUsers)
        {
            // The post is built as a shared feed item.
            return PostHelper.FillOutPost(post,
                                          user,
                                          null,
                                          taggedUsers,
                                          places,
                                          images,
                                          FeedType.Shared,
                                          String.Empty,
                                          true,
                                          false,
                                          false);
        }

        private void GetPost()
        {
            // load post data
            FacebookData.Current.Multiquery(FqlQueries.GetPost(this.PostId),
                                            (results, exception) =>
                                            {
                                                if (exception == null)
                                                {
                                                    // The multiquery results are read by position: post,
                                                    // author, images, places, tagged users. A result of
                                                    // another type becomes null through the "as" casts.
                                                    var post = results[0] as List<Post>;
                                                    var user = results[1] as List<User>;
                                                    var images = results[2] as List<PhotoSource>;
                                                    var places = results[3] as List<Place>;
                                                    var taggedUsers = results[4] as List<User>;

                                                    // The post is filled in only when both the post and
                                                    // its author were found. Otherwise Post stays unset
                                                    // and no change is raised.
                                                    if (post.Count > 0 && user.Count > 0)
                                                    {
                                                        this.Post = this.FillOutPost(post[0],
                                                                                     user[0],
                                                                                     images,
                                                                                     places,
                                                                                     taggedUsers);

                                                        // notify
                                                        this.RaisePropertyChanged(() => this.Post);
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Write("An error occured while loading post: " + exception.ToString());
                                                }
                                            });
        }

        /// <summary>
        /// Returns an empty string when nothing is selected. Otherwise it returns JSON with only
        /// the non-empty fields among value, friends and allow; if only Value is set, the object
        /// has that single key.
        /// </summary>
        private string GetPrivacy()
        {
            var privacy = this.PrivacyVm.SelectedPrivacy;

            var privacyDictionary = string.Empty;

            if (privacy != null)
            {
                var values = new Dictionary<string, object>();

                if (!string.IsNullOrEmpty(privacy.Value))
                    values.Add("value", privacy.Value);

                if (!string.IsNullOrEmpty(privacy.Friends))
                    values.Add("friends", privacy.Friends);

                if (!string.IsNullOrEmpty(privacy.Allow))
                    values.Add("allow", privacy.Allow);

                privacyDictionary = JSONHelper.SerializeObject(values);
            }

            return privacyDictionary;
        }

        private void InvalidateCache()
        {
            // The key is "Feed_" plus the feed type and user id, cleared both on disk and in
            // memory.
            IsoStorageFileExtensions.DeleteCache(String.Format("Feed_{0}_{1}", this.FeedType, this.UserId),
                                                 this.LoggedInUserId);

            Cache.Current.Invalidate(String.Format("Feed_{0}_{1}", this.FeedType, this.UserId));
        }

        private void OnShareComplete(Post result, Exception exception, bool errorHandled, Action<Exception> onComplete)
        {
            // The cache is cleared only when the share returned a post with an id and no
            // exception.
            if (result != null && exception == null && !string.IsNullOrEmpty(result.Id))
            {
                this.InvalidateCache();
            }

            if (exception != null)
            {
                Log.Write("An error occured while sharing post: " + exception.ToString());
            }

            // Called on success and on failure; a null argument means the share succeeded.
            onComplete(exception);
        }
    }
}
