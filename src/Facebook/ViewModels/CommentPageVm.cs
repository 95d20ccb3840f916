/*
 * Drives a page that shows one post's comments and likes and lets the user like, comment, edit and
 * delete. Load first tries the cached post under "Post_{PostId}". If that is stale or missing, it
 * runs LoadComments and LoadLikes one after the other. Only the first of the two asks the query to
 * return the post itself, which ProcessPost rebuilds. Both loaders apply their results on the
 * dispatcher thread, share the reloadComments/reloadLikes flags, and write the result back to the
 * per-post cache and to the cached feed through UpdateCache. Every write action goes through
 * FacebookData and ends in OnUpdateComplete, which re-enables posting and forces a full reload on
 * success.
 */
using Facebook.Api;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
namespace Facebook.ViewModels
{
    /// <summary>
    /// CanPost is the posting gate. It is cleared while a comment publish or edit is in flight, and
    /// set back to true by OnUpdateComplete and by the finally blocks of both loaders.
    /// </summary>
    public class CommentPageVm : LoadableViewModel, ICanPost
    {
        private Post post;

        private List<Like> likes;

        private string newComment;

        /// <summary>
        /// Starts true so the user can post before any load has finished.
        /// </summary>
        private bool canPost = true;

        private bool userLikes;

        /// <summary>
        /// When both reload flags are false, whichever loader runs sets both to true, so the
        /// comment list and the like list are both refreshed. Each loader clears only its own flag,
        /// and only once it has stored its list on the post.
        /// </summary>
        private bool reloadComments;

        private bool reloadLikes;

        /// <summary>
        /// Starts as an empty collection, so the Comments setter always merges into this single
        /// instance. The bound list is updated item by item instead of being swapped out.
        /// </summary>
        private ObservableCollection<Comment> comments = new ObservableCollection<Comment>();

        public bool CanPost
        {
            get
            {
                return this.canPost;
            }
            set
            {
                // Equal values return early so bindings are not notified for no change.
                bool flag = this.canPost == value;
                if (!flag)
                {
                    this.canPost = value;
                    base.RaisePropertyChanged<bool>(() => this.CanPost);
                }
            }
        }

        public string PostId
        {
            get;
            set;
        }

        public FeedType FeedType
        {
            get;
            set;
        }

        public string FeedUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Load compares this with the number of cached comments; any difference treats the cache
        /// as stale and forces a network load.
        /// </summary>
        public int ExpectedComments
        {
            get;
            set;
        }

        /// <summary>
        /// Load compares this with the number of cached likes; any difference forces a network
        /// load.
        /// </summary>
        public int ExpectedLikes
        {
            get;
            set;
        }

        public Post Post
        {
            get
            {
                return this.post;
            }
            set
            {
                // CanLike, CanComment and CanShare are computed from Post, so they are
                // re-announced together with it.
                bool flag = value != this.post;
                if (flag)
                {
                    this.post = value;
                    base.RaisePropertyChanged<Post>(() => this.Post);
                    base.RaisePropertyChanged<bool>(() => this.CanLike);
                    base.RaisePropertyChanged<bool>(() => this.CanComment);
                    base.RaisePropertyChanged<bool>(() => this.CanShare);
                }
            }
        }

        public ObservableCollection<Comment> Comments
        {
            get
            {
                return this.comments;
            }
            set
            {
                // The new collection is merged into the existing one rather than assigned. For
                // example, with current [A,B,C] and new [A,B',D,E], where B' has B's id but a new
                // LikeCount: A is kept, B is replaced by B', C is replaced by D because the ids
                // differ, and E is appended. A null value is treated as empty, which removes every
                // item.
                bool flag = value != this.comments;
                if (flag)
                {
                    bool flag2 = value != null;
                    if (flag2)
                    {
                        // Clearing Status lets CommentsStatus fall back to its own empty-list
                        // message.
                        this.Status = string.Empty;
                    }

                    bool flag3 = this.comments == null;
                    if (flag3)
                    {
                        this.comments = value;
                        base.RaisePropertyChanged<ObservableCollection<Comment>>(() => this.Comments);
                    }
                    else
                    {
                        ObservableCollection<Comment> observableCollection = value ?? new ObservableCollection<Comment>();
                        for (int i = 0; i < Math.Min(observableCollection.Count, this.comments.Count); i++)
                        {
                            bool flag4 = this.comments[i].CommentId != observableCollection[i].CommentId;
                            if (flag4)
                            {
                                this.comments[i] = observableCollection[i];
                            }
                            else
                            {
                                // For items with the same id, only UserLikes, LikeCount, CanLike
                                // and Message are compared. A change to any other field leaves the
                                // old object in place.
                                bool flag5 = this.comments[i].UserLikes != observableCollection[i].UserLikes || this.comments[i].LikeCount != observableCollection[i].LikeCount || this.comments[i].CanLike != observableCollection[i].CanLike || this.comments[i].Message != observableCollection[i].Message;
                                if (flag5)
                                {
                                    this.comments[i] = observableCollection[i];
                                }
                            }
                        }

                        for (int j = this.comments.Count; j < observableCollection.Count; j++)
                        {
                            this.comments.Add(observableCollection[j]);
                        }

                        bool flag6 = this.comments.Count > observableCollection.Count;
                        if (flag6)
                        {
                            // Items are removed from the end backwards, so the indexes still to be
                            // visited stay valid.
                            for (int k = this.comments.Count - 1; k >= observableCollection.Count; k--)
                            {
                                this.comments.RemoveAt(k);
                            }
                        }
                    }

                    // CommentsCount comes from Post.CommentCount, not from the collection, so the
                    // people hub gets the post's reported count.
                    base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                    base.RaisePropertyChanged<int>(() => this.CommentsCount);
                    base.RaisePropertyChanged<string>(() => this.CommentsLabel);
                    PeopleHubHelper.UpdateCommentCount(this.PostId, this.CommentsCount);
                }
            }
        }

        public List<Like> Likes
        {
            get
            {
                return this.likes;
            }
            set
            {
                bool flag = value != this.likes;
                if (flag)
                {
                    // The list reference is replaced whole. LikesStatus is raised too because it
                    // depends on both Likes and Status.
                    this.likes = value;
                    bool flag2 = this.likes != null;
                    if (flag2)
                    {
                        this.Status = string.Empty;
                    }

                    base.RaisePropertyChanged<string>(() => this.LikesStatus);
                    base.RaisePropertyChanged<List<Like>>(() => this.Likes);
                    base.RaisePropertyChanged<int>(() => this.LikesCount);
                    base.RaisePropertyChanged<string>(() => this.LikesLabel);
                }
            }
        }

        /// <summary>
        /// This is the post's own counter, 0 with no post, and it can differ from Comments.Count.
        /// </summary>
        public int CommentsCount
        {
            get
            {
                bool flag = this.Post != null;
                int result;
                if (flag)
                {
                    result = this.Post.CommentCount;
                }
                else
                {
                    result = 0;
                }

                return result;
            }
        }

        public string CommentsLabel
        {
            get
            {
                // Only exactly one takes the singular label; zero and every other count take the
                // plural.
                bool flag = this.CommentsCount != 1;
                string result;
                if (flag)
                {
                    result = StringLibrary.LabelComments;
                }
                else
                {
                    result = StringLibrary.LabelComment;
                }

                return result;
            }
        }

        public string LikesLabel
        {
            get
            {
                // Uses the same rule as CommentsLabel: the singular label is used only when
                // LikesCount is exactly 1.
                bool flag = this.LikesCount != 1;
                string result;
                if (flag)
                {
                    result = StringLibrary.LabelLikesCount;
                }
                else
                {
                    result = StringLibrary.LabelLike;
                }

                return result;
            }
        }

        public int LikesCount
        {
            get
            {
                bool flag = this.Post != null;
                int result;
                if (flag)
                {
                    result = this.Post.LikeCount;
                }
                else
                {
                    result = 0;
                }

                return result;
            }
        }

        public string LikesStatus
        {
            get
            {
                string text = this.Status;
                // A non-empty Status always wins. The no-likes message shows only when idle and
                // the list has been loaded but is empty. While Likes is still null, the result is
                // just Status.
                bool flag = string.IsNullOrEmpty(text) && !base.IsLoading && this.Likes != null && this.Likes.Count == 0;
                if (flag)
                {
                    text = StringLibrary.MessageNoLikes;
                }

                return text;
            }
        }

        public string CommentsStatus
        {
            get
            {
                string text = this.Status;
                // Follows the same rule as LikesStatus, applied to the comments collection.
                bool flag = string.IsNullOrEmpty(text) && !base.IsLoading && this.Comments != null && this.Comments.Count == 0;
                if (flag)
                {
                    text = StringLibrary.MessageNoComments;
                }

                return text;
            }
        }

        public Visibility CommentsStatusVisibility
        {
            get
            {
                // The empty-comments message is visible only when not loading and Comments exists
                // but holds no items.
                bool flag = base.IsLoading || this.Comments == null;
                Visibility result;
                if (flag)
                {
                    result = Visibility.Collapsed;
                }
                else
                {
                    bool flag2 = this.Comments != null && Enumerable.Any<Comment>(this.Comments);
                    if (flag2)
                    {
                        result = Visibility.Collapsed;
                    }
                    else
                    {
                        result = Visibility.Visible;
                    }
                }

                return result;
            }
        }

        public Visibility LoadingVisibility
        {
            get
            {
                // Each read of this property also raises a change for CommentsStatusVisibility, so
                // refreshing the loading indicator refreshes the empty-list message as well.
                base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                bool isLoading = base.IsLoading;
                Visibility result;
                if (isLoading)
                {
                    result = Visibility.Visible;
                }
                else
                {
                    result = Visibility.Collapsed;
                }

                return result;
            }
        }

        public bool UserLikes
        {
            get
            {
                return this.userLikes;
            }
            set
            {
                // Notifies on every set, even when the value has not changed.
                this.userLikes = value;
                base.RaisePropertyChanged<bool>(() => this.UserLikes);
            }
        }

        public bool CanLike
        {
            get
            {
                return this.Post != null && this.Post.Likes.CanLike;
            }
        }

        public bool CanComment
        {
            get
            {
                return this.Post != null && this.Post.Comments.CanPost;
            }
        }

        public bool CanShare
        {
            get
            {
                return this.Post != null && this.Post.CanShare;
            }
        }

        public string GraphPhotoId
        {
            get;
            set;
        }

        /// <summary>
        /// Toggles the post like: DELETE on "{PostId}/likes" when the user already likes it, POST
        /// otherwise. Success means a non-null response with Result true. With no post or no Likes
        /// data, no request is sent and the callback is never invoked.
        /// </summary>
        public void ChangeLike(Action<bool, bool> callback)
        {
            bool flag = this.post != null && this.post.Likes != null;
            if (flag)
            {
                bool userLikes = this.post.Likes.UserLikes;
                if (userLikes)
                {
                    FacebookData.Current.Delete<BooleanResponse>(this.post.PostId + "/likes", delegate(BooleanResponse r, Exception e, bool h)
                    {
                        this.OnUpdateComplete(r != null && r.Result, e, h, callback);
                    });
                }
                else
                {
                    FacebookData.Current.Post<BooleanResponse>(this.post.PostId + "/likes", delegate(BooleanResponse r, Exception e, bool h)
                    {
                        this.OnUpdateComplete(r != null && r.Result, e, h, callback);
                    });
                }
            }
        }

        public override void Load(bool isRefresh)
        {
            // The task returned by the two-argument overload is not awaited here; commentsMode
            // true makes comments load first.
            this.Load(isRefresh, true);
        }

        /// <summary>
        /// Returns at once if a load is already running. On a cache hit, Post, Comments and Likes
        /// are filled straight from the cache. If the counts disagree with the expected ones, the
        /// entry is still shown but treated as a miss. For example, ExpectedComments 5 against 3
        /// cached comments sets inCache to false, so the network is queried.
        /// </summary>
        public async Task Load(bool isRefresh, bool commentsMode)
        {
            bool flag = base.IsLoading;
            if (!flag)
            {
                base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                Post cached;
                bool inCache = Cache.Current.TryGet<Post>(string.Format("Post_{0}", this.PostId), out cached);
                bool flag2 = inCache && cached != null;
                if (flag2)
                {
                    this.Post = cached;
                    this.Comments = new ObservableCollection<Comment>(cached.Comments.Data);
                    this.Likes = cached.Likes.LikeList;
                    bool flag3 = (this.Comments != null && this.Comments.Count != this.ExpectedComments) || (this.Likes != null && this.Likes.Count != this.ExpectedLikes);
                    if (flag3)
                    {
                        inCache = false;
                    }
                }

                // The fast path needs a non-refresh call, a usable cache entry, and both lists
                // already filled by an earlier load. inCache being true here implies cached is
                // non-null.
                bool flag4 = !isRefresh && inCache && cached.Comments.IsCommentListInitialized && cached.Likes.IsLikeListInitialized;
                if (flag4)
                {
                    this.NotifyLoadComplete(true);
                }
                else
                {
                    this.Status = StringLibrary.MessageLoading;
                    this.IsLoading = true;
                    base.RaisePropertyChanged<Visibility>(() => this.LoadingVisibility);
                    // commentsMode picks which list loads first. That first call passes loadPost
                    // true, so the post is fetched only once, and the second call fetches only its
                    // own list.
                    if (commentsMode)
                    {
                        // The inner delegate awaits the first load, which rethrows its fault. It
                        // then runs the second load and posts NotifyLoadComplete to the
                        // dispatcher. Unwrap makes the outer await wait for that whole chain, not
                        // just the first task.
                        await this.LoadComments(true).ContinueWith(async delegate(Task continuation)
                        {
                            await continuation;
                            await this.LoadLikes(false);
                            Deployment.Current.Dispatcher.BeginInvoke(delegate
                            {
                                this.NotifyLoadComplete(true);
                            });
                        }).Unwrap();
                    }
                    else
                    {
                        await this.LoadLikes(true).ContinueWith(async delegate(Task continuation)
                        {
                            await continuation;
                            await this.LoadComments(false);
                            Deployment.Current.Dispatcher.BeginInvoke(delegate
                            {
                                this.NotifyLoadComplete(true);
                            });
                        }).Unwrap();
                    }
                }
            }
        }

        /// <summary>
        /// With loadPost true, the multiquery results are laid out as: 0 posts, 1 post images, 2
        /// tagged places, 3 comments, 4 comment likes, 5 users, 6 photo images. With loadPost
        /// false, the last four move down to indexes 0–3. A failed query sets DataLoadFailed and
        /// returns before anything is dispatched.
        /// </summary>
        private async Task LoadComments(bool loadPost)
        {
            List<object> results = null;
            try
            {
                results = await FacebookData.Current.Multiquery(FqlQueries.GetPostComments(this.PostId, this.GraphPhotoId, loadPost), FeedVm.GetMigrationSettings(this.FeedType));
            }
            catch (Exception)
            {
                this.DataLoadFailed = true;
                return;
            }

            // The results touch bound properties and the ObservableCollection, so they are applied
            // on the UI dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                try
                {
                    this.IsLoading = false;
                    this.Status = string.Empty;
                    base.RaisePropertyChanged<Visibility>(() => this.LoadingVisibility);
                    List<Comment> comments = (List<Comment>)results[(loadPost ? 3 : 0)];
                    List<Like> commentLikes = (List<Like>)results[(loadPost ? 4 : 1)];
                    List<User> users = (List<User>)results[(loadPost ? 5 : 2)];
                    List<PhotoSource> photoImages = (List<PhotoSource>)results[(loadPost ? 6 : 3)];
                    bool flag = loadPost;
                    if (flag)
                    {
                        List<Post> mostRecentResult = (List<Post>)results[0];
                        List<PhotoSource> postImages = (List<PhotoSource>)results[1];
                        List<Place> taggedPlacesResult = (List<Place>)results[2];
                        // If the post cannot be rebuilt, the handler stops here; the finally block
                        // still re-enables posting.
                        bool flag2 = !this.ProcessPost(mostRecentResult, users, taggedPlacesResult, postImages);
                        if (flag2)
                        {
                            return;
                        }
                    }

                    // Without a post there is nothing to attach comments to, so neither the lists
                    // nor the cache are touched.
                    bool flag3 = this.Post == null;
                    if (!flag3)
                    {
                        string postOwnerId = this.Post.ActorId;
                        bool flag4 = !this.reloadComments && !this.reloadLikes;
                        if (flag4)
                        {
                            this.reloadComments = true;
                            this.reloadLikes = true;
                        }

                        bool flag5 = this.reloadComments && comments != null;
                        if (flag5)
                        {
                            // The list is reversed in place before the join, so comments show in
                            // the opposite order to the query. The join is an inner join on author
                            // id, so a comment whose author is missing from users is dropped.
                            comments.Reverse();
                            List<Comment> comments3 = comments.Join(users, (Comment c) => c.From.Id, (User u) => u.UserId, (Comment c, User u) => this.FillOutComment(c, u, commentLikes, users, postOwnerId, this.Post.Permalink)).ToList<Comment>();
                            // If the post has no Comments container, the new list is not stored
                            // and reloadComments stays true.
                            bool flag6 = this.Post.Comments != null;
                            if (flag6)
                            {
                                this.Post.Comments.IsCommentListInitialized = true;
                                this.Post.Comments.Data = comments3;
                                this.Comments = new ObservableCollection<Comment>(comments3);
                                this.reloadComments = false;
                            }
                        }

                        // The cache is refreshed even when reloadComments was already false and no
                        // list changed.
                        this.UpdateCache();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    this.DataLoadFailed = true;
                    base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                    base.RaisePropertyChanged<string>(() => this.LikesStatus);
                }
                finally
                {
                    this.CanPost = true;
                }
            });
        }

        /// <summary>
        /// With loadPost true, the results are laid out as: 0 posts, 1 post images, 2 tagged
        /// places, 3 likes, 4 users. With loadPost false, likes and users are at 0 and 1.
        /// </summary>
        private async Task LoadLikes(bool loadPost)
        {
            List<object> results = new List<object>();
            try
            {
                results = await FacebookData.Current.Multiquery(FqlQueries.GetPostLikes(this.PostId, this.GraphPhotoId, loadPost), FeedVm.GetMigrationSettings(this.FeedType));
            }
            catch (Exception)
            {
                this.DataLoadFailed = true;
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                try
                {
                    this.IsLoading = false;
                    this.Status = string.Empty;
                    base.RaisePropertyChanged<Visibility>(() => this.LoadingVisibility);
                    List<Like> likes = (List<Like>)results[(loadPost ? 3 : 0)];
                    List<User> users = (List<User>)results[(loadPost ? 4 : 1)];
                    bool flag = loadPost;
                    if (flag)
                    {
                        List<Post> mostRecentResult = (List<Post>)results[0];
                        List<PhotoSource> postImages = (List<PhotoSource>)results[1];
                        List<Place> taggedPlacesResult = (List<Place>)results[2];
                        bool flag2 = !this.ProcessPost(mostRecentResult, users, taggedPlacesResult, postImages);
                        if (flag2)
                        {
                            return;
                        }
                    }

                    // Uses the same first-load rule as LoadComments: if neither flag is set, both
                    // are set so both loaders apply their data.
                    bool flag3 = !this.reloadComments && !this.reloadLikes;
                    if (flag3)
                    {
                        this.reloadComments = true;
                        this.reloadLikes = true;
                    }

                    bool flag4 = this.reloadLikes;
                    if (flag4)
                    {
                        // Inner join on user id: a like whose user is not in the results is
                        // dropped from the list.
                        List<Like> likeList = likes.Join(users, (Like l) => l.UserId, (User u) => u.UserId, (Like l, User u) => this.FillOutLikes(l, u)).ToList<Like>();
                        bool flag5 = this.Post != null && this.Post.Likes != null;
                        if (flag5)
                        {
                            this.Post.Likes.LikeList = likeList;
                            this.Post.Likes.IsLikeListInitialized = true;
                            this.Post.Likes.UserLikes = this.Post.Likes.UserLikes;
                            this.Post.Likes.Count = this.Post.Likes.Count;
                            this.Post.Likes.CanLike = this.Post.Likes.CanLike;
                            this.Likes = likeList;
                            // Copies the post's flag into UserLikes so the bound like state
                            // matches what was just loaded.
                            this.UserLikes = this.Post.Likes.UserLikes;
                            this.reloadLikes = false;
                        }
                    }

                    if (this.Post != null)
                    {
                        this.UpdateCache();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    this.DataLoadFailed = true;
                    base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                    base.RaisePropertyChanged<string>(() => this.LikesStatus);
                }
                finally
                {
                    this.CanPost = true;
                }
            });
        }

        /// <summary>
        /// Rebuilds the single post from the query rows. It does a left join to users on ActorId
        /// and another on TargetId, and DefaultIfEmpty keeps the post with a null user when either
        /// side has no match. For example, one post with its actor found once and no matching
        /// target gives one row. SingleOrDefault returns null for zero rows and throws for more
        /// than one, which the caller's catch block then handles.
        /// </summary>
        private bool ProcessPost(List<Post> mostRecentResult, List<User> users, List<Place> taggedPlacesResult, List<PhotoSource> postImages)
        {
            bool flag = !Enumerable.Any<Post>(mostRecentResult);
            bool result;
            if (flag)
            {
                this.DataLoadFailed = true;
                base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                base.RaisePropertyChanged<string>(() => this.LikesStatus);
                result = false;
            }
            else
            {
                Post post = mostRecentResult.GroupJoin(users, (Post m) => m.ActorId, (User u) => u.UserId, (Post m, IEnumerable<User> joinedUsers) => new
                {
                    m = m,
                    joinedUsers = joinedUsers
                }).GroupJoin(users, a => a.m.TargetId, (User t) => t.UserId, (a, joinedTargetUsers) => new
                {
                    a = a,
                    joinedTargetUsers = joinedTargetUsers
                }).SelectMany(a => a.a.joinedUsers.DefaultIfEmpty<User>(), (a, joinedUser) => new
                {
                    a = a,
                    joinedUser = joinedUser
                }).SelectMany(a => a.a.joinedTargetUsers.DefaultIfEmpty<User>(), (a, joinedTargetUser) => this.FillOutPost(a.a.a.m, a.joinedUser, joinedTargetUser, users, taggedPlacesResult, postImages)).SingleOrDefault<Post>();
                // Zero rows after the joins is reported the same way as an empty result.
                bool flag2 = post == null;
                if (flag2)
                {
                    Log.Write(string.Format("Unable to find the Post for Post Id = {0}", this.PostId));
                    this.DataLoadFailed = true;
                    base.RaisePropertyChanged<Visibility>(() => this.CommentsStatusVisibility);
                    base.RaisePropertyChanged<string>(() => this.LikesStatus);
                    result = false;
                }
                else
                {
                    this.Post = post;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// If the feed cache "Feed_{FeedType}_{FeedUserId}" contains this post, its Comments and
        /// Likes are pointed at this view model's objects. The feed list is then stored again and
        /// change notices are raised on that feed post. The per-post entry is written in every
        /// case, keyed by the PostId property.
        /// </summary>
        private void UpdateCache()
        {
            ObservableCollection<Post> postCache;
            bool flag = Cache.Current.TryGet<ObservableCollection<Post>>(string.Format("Feed_{0}_{1}", this.FeedType, this.FeedUserId), out postCache);
            if (flag)
            {
                Post post = postCache.FirstOrDefault((Post p) => p.PostId == this.Post.PostId);
                bool flag2 = post != null;
                if (flag2)
                {
                    post.Comments = this.Post.Comments;
                    post.Likes = this.Post.Likes;
                    Cache.Current.Set(string.Format("Feed_{0}_{1}", this.FeedType, this.FeedUserId), postCache);
                    base.RaisePropertyChanged(post, "Comments");
                    base.RaisePropertyChanged(post, "Likes");
                }
            }

            Cache.Current.Set(string.Format("Post_{0}", this.PostId), this.Post);
        }

        /// <summary>
        /// Passes this page's FeedType and FeedUserId, plus fixed flags, through to PostHelper.
        /// </summary>
        private Post FillOutPost(Post post, User user, User targetUser, List<User> taggedUsers, List<Place> taggedPlaces, List<PhotoSource> photoImages)
        {
            return PostHelper.FillOutPost(post, user, targetUser, taggedUsers, taggedPlaces, photoImages, this.FeedType, this.FeedUserId, true, true, false);
        }

        /// <summary>
        /// Mutates the given comment and returns it. From is rebuilt from the matched user, and
        /// Likes keeps only the likes whose ObjectId equals this CommentId and whose user is
        /// present. For example, 3 likes in total, 2 of them on this comment with known users,
        /// gives 2 entries in comment.Likes.
        /// </summary>
        private Comment FillOutComment(Comment comment, User user, IEnumerable<Like> likes, IEnumerable<User> likedUsers, string postOwnerId, string postUrl)
        {
            comment.From = new Item
            {
                Id = user.UserId,
                Name = user.Name,
                Type = user.Type
            };
            comment.FeedType = this.FeedType;
            comment.FeedUserId = this.FeedUserId;
            comment.UserThumbnailUri = user.UserThumbnailUri;
            comment.PostOwnerId = postOwnerId;
            comment.Link = postUrl;
            List<Like> commentLikes = (from l in likes
            join lu in likedUsers on l.UserId equals lu.UserId
            where l.ObjectId == comment.CommentId
            select this.FillOutLikes(l, lu)).ToList<Like>();
            comment.Likes = commentLikes;
            return comment;
        }

        /// <summary>
        /// Mutates the like in place, replacing From and the thumbnail with the matched user's
        /// data.
        /// </summary>
        private Like FillOutLikes(Like like, User user)
        {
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
        /// Shared completion for every write action. CanPost is re-enabled first whatever the
        /// outcome. Success requires no error and result true. In that case both reload flags are
        /// forced and a refresh is started without waiting, so the callback gets true before the
        /// reload finishes. If a load is already running, that refresh returns at once. The
        /// handledError flag is passed unchanged as the callback's second argument.
        /// </summary>
        private void OnUpdateComplete(bool result, Exception error, bool handledError, Action<bool, bool> uiCallback)
        {
            this.CanPost = true;
            bool flag = error == null && result;
            if (flag)
            {
                try
                {
                    this.reloadComments = true;
                    this.reloadLikes = true;
                    this.Load(true);
                    bool flag2 = uiCallback != null;
                    if (flag2)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            uiCallback(true, handledError);
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    bool flag3 = uiCallback != null;
                    if (flag3)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            uiCallback(false, handledError);
                        });
                    }
                }
            }
            else
            {
                // On failure, any error is logged and the callback gets false.
                bool flag4 = error != null;
                if (flag4)
                {
                    Log.Write(error.ToString());
                }

                bool flag5 = uiCallback != null;
                if (flag5)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        uiCallback(false, handledError);
                    });
                }
            }
        }

        public void PublishComment(string newComment, Action<bool, bool> callback)
        {
            // Line endings are normalized to LF. For example, "a\r\nb\rc" becomes "a\nb\nc". CRLF
            // is replaced first so it does not turn into two line breaks.
            this.newComment = newComment.Replace("\r\n", "\n").Replace("\r", "\n");
            this.CanPost = false;
            // The people hub count is raised by one before the request is sent, so it is ahead of
            // the server even if the post then fails.
            PeopleHubHelper.UpdateCommentCount(this.PostId, this.CommentsCount + 1);
            // A non-null returned Comment counts as success.
            FacebookData.Current.Post<Comment>(this.PostId + "/comments", new Dictionary<string, string>
            {
                {
                    "message",
                    this.newComment
                }
            }, delegate(Comment c, Exception e, bool h)
            {
                this.OnUpdateComplete(c != null, e, h, callback);
            });
        }

        public void EditComment(string editedComment, string commentId, Action<bool, bool> callback)
        {
            // Uses the same line-ending normalization as PublishComment.
            editedComment = editedComment.Replace("\r\n", "\n").Replace("\r", "\n");
            this.CanPost = false;
            // The edit is a POST to the comment's own id; success requires a BooleanResponse with
            // Result true.
            FacebookData.Current.Post<BooleanResponse>(commentId, new Dictionary<string, string>
            {
                {
                    "message",
                    editedComment
                }
            }, delegate(BooleanResponse c, Exception e, bool h)
            {
                this.OnUpdateComplete(c != null && c.Result, e, h, callback);
            });
        }

        /// <summary>
        /// Unlike publish and edit, this does not clear CanPost first; OnUpdateComplete still sets
        /// it to true.
        /// </summary>
        public void DeleteComment(string commentId, Action<bool, bool> callback)
        {
            FacebookData.Current.Delete<BooleanResponse>(commentId, delegate(BooleanResponse r, Exception e, bool h)
            {
                this.OnUpdateComplete(r != null && r.Result, e, h, callback);
            });
        }

        /// <summary>
        /// Toggles the like on comment.Id, not CommentId: DELETE on "{Id}/likes" when the user
        /// already likes it, POST otherwise.
        /// </summary>
        public void ChangeCommentLike(Comment comment, Action<bool, bool> callback)
        {
            bool userLikes = comment.UserLikes;
            if (userLikes)
            {
                FacebookData.Current.Delete<BooleanResponse>(comment.Id + "/likes", delegate(BooleanResponse r, Exception e, bool h)
                {
                    this.OnUpdateComplete(r != null && r.Result, e, h, callback);
                });
            }
            else
            {
                FacebookData.Current.Post<BooleanResponse>(comment.Id + "/likes", delegate(BooleanResponse r, Exception e, bool h)
                {
                    this.OnUpdateComplete(r != null && r.Result, e, h, callback);
                });
            }
        }

        /// <summary>
        /// Nothing in this class subscribes to events, so there is nothing to detach.
        /// </summary>
        public override void UnwireEventHandlers()
        {
        }
    }
}
