/*
 * Drives one feed screen by filling an observable list of posts. It tries the in-memory cache
 * first, then the disk cache, and then a multi-query web request whose shape depends on whether
 * the load is a full refresh, an older page or a check for newer posts. All web results go through
 * MergePosts, which inserts, queues, replaces or removes posts on the UI thread and then rewrites
 * both caches through UpdateCache. The flags isNextPage, IsFullRefresh and IsLoading are shared
 * state: they are set before a request, read by GetQueries to build it, and cleared when its
 * results are merged. After a load, a scheduled request for the signed-in user's Home or
 * RecentActivity feed keeps checking for new posts, and its results go through the same merge.
 */
using Facebook.Api;
using Facebook.Common;
using Facebook.Common.Instrumentation;
using Facebook.Data;
using Facebook.Data.Helpers;
using Facebook.Data.Scheduling;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;
using ImageTools;
using Microsoft.Xna.Framework.Media;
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
    /// Implements IViewStateStorage through LoadState, SaveState, GetItemID and LoadDataItem, which
    /// let a view save its position and find the same posts again by PostId.
    /// </summary>
    public class FeedVm : LoadableViewModel, IViewStateStorage
    {
        private const int MaxNewStoriesToCheck = 25;
        /// <summary>
        /// Used as the size of each web request but a date-based AwaitLoad's, which asks for its own
        /// limit, as the cap when merged new stories push the first
        /// page past this length, and as the number of posts kept when ResetNewStories switches
        /// feeds.
        /// </summary>
        private const int PageSize = 25;

        ~FeedVm()
        {
        }

        #region Properties

        private string userId;
        /// <summary>
        /// isNextPage is set by NextPage and cleared once a page is merged or the cache is written.
        /// isNativeFeedNextPage is set by the date-based AwaitLoad and makes GetQueries page from
        /// nativeFeedLastEpochCreatedTime, with nativeFeedLimit posts; it is cleared when that load
        /// ends.
        /// </summary>
        private bool isNextPage, isNativeFeedNextPage;
        private string nativeFeedLastEpochCreatedTime;
        private int nativeFeedLimit;
        private bool feedWasRestored;
        private bool mergeNewStories;
        /// <summary>
        /// Changing the value pushes it to every post already in Feed; posts fetched later get it
        /// through the join helper's parameter instead.
        /// </summary>
        public bool ShowAttachmentAndThumbnail
        {
            get
            {
                return this.showAttachmentAndThumbnail;
            }
            set
            {
                if (this.showAttachmentAndThumbnail != value)
                {
                    this.showAttachmentAndThumbnail = value;
                    foreach (Post post in feed)
                    {
                        post.ShowAttachmentAndThumbnail = this.showAttachmentAndThumbnail;
                    }
                }
            }
        }
        public string UserId
        {
            get
            {
                // An empty or unset id falls back to the signed-in user, so the cache keys and
                // queries for one's own feed are the same whether or not UserId was assigned.
                return string.IsNullOrEmpty(this.userId) ? LoggedInUserId : this.userId;
            }
            set
            {
                this.userId = value;
                RaisePropertyChanged(() => UserId);
            }
        }
        public string ViewPortCacheKey { get; set; }
        public FeedType FeedType { get; set; }
        /// <summary>
        /// cacheData and diskCache are the out targets of the memory and disk cache reads in
        /// AwaitLoad and LoadInternal; LoadInternal nulls both before it reads.
        /// </summary>
        private ObservableCollection<Post> cacheData;
        private List<Post> diskCache;
        private bool isFullRefresh;
        public bool IsFullRefresh
        {
            get
            {
                return this.isFullRefresh;
            }
            set
            {
                if (this.isFullRefresh != value)
                {
                    this.isFullRefresh = value;
                    RaisePropertyChanged(() => IsFullRefresh);
                }
            }
        }
        /// <summary>
        /// MergePosts inserts a new post before the first post with an earlier OrderByDateTime,
        /// which keeps this list newest first when it already is.
        /// </summary>
        private LLSObservableCollection<Post> feed = new LLSObservableCollection<Post>();
        public LLSObservableCollection<Post> Feed
        {
            get
            {
                return this.feed;
            }
            set
            {
                if (feed != value)
                {
                    feed = value;
                    RaisePropertyChanged(() => Feed);
                }
            }
        }
        /// <summary>
        /// Holds posts newer than the visible feed that were not merged into it. NewStoriesCount
        /// tracks how many there are, and ResetNewStories either drops them or moves them into
        /// Feed.
        /// </summary>
        private ObservableCollection<Post> newStories = new ObservableCollection<Post>();
        public ObservableCollection<Post> NewStories
        {
            get
            {
                return newStories;
            }
            set
            {
                if (newStories != value)
                {
                    newStories = value;
                    RaisePropertyChanged(() => NewStories);
                }
            }
        }
        private int newStoriesCount;
        public int NewStoriesCount
        {
            get
            {
                return this.newStoriesCount;
            }
            set
            {
                if (value != this.newStoriesCount)
                {
                    this.newStoriesCount = value;
                    RaisePropertyChanged(() => NewStoriesCount);
                }
            }
        }
        /// <summary>
        /// Set true when Feed comes from the disk cache, and set again from MergePosts's
        /// dataWasRestored argument after every merge, so a later web merge sets it back to false.
        /// </summary>
        public bool DataWasRestored
        {
            get
            {
                return this.feedWasRestored;
            }
            set
            {
                if (value != this.feedWasRestored)
                {
                    this.feedWasRestored = value;

                    RaisePropertyChanged("DataWasRestored");
                }
            }
        }
        /// <summary>
        /// When true, newer posts found by a check are inserted straight into Feed and the first
        /// page is trimmed to PageSize; when false they are queued in NewStories. LoadFromWeb reads
        /// it when results arrive, not when the request starts.
        /// </summary>
        public bool MergeNewStories
        {
            get
            {
                return this.mergeNewStories;
            }
            set
            {
                if (value != this.mergeNewStories)
                {
                    this.mergeNewStories = value;
                    RaisePropertyChanged("MergeNewStories");
                }
            }
        }

        public bool CanPinToStart { get { return false; } }

        /// <summary>
        /// Has no change notification of its own; LoadFromWeb and MergePosts raise IsPaginating
        /// after setting it, while UpdateCache clears it without raising.
        /// </summary>
        public bool IsPaginating { get; set; }

        public bool IsSocialExtensibility { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Optional group screen model whose IsFullRefresh flag is cleared once this feed finishes
        /// a load.
        /// </summary>
        private GroupVm groupVm;
        private bool showAttachmentAndThumbnail = true;

        public static readonly List<FeedType> ProfileFeedTypes = new List<FeedType> { FeedType.Photos, FeedType.Videos, FeedType.Notes };

        public void Load(bool isRefresh, GroupVm groupVm)
        {
            this.groupVm = groupVm;
            LoadInternal(isRefresh);
        }

        public override void Load(bool isRefresh)
        {
            LoadInternal(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
        }

        /// <summary>
        /// The flag makes GetQueries ask for posts older than the last one in Feed, and makes
        /// MergePosts only append them. If a load is already running, LoadInternal returns and the
        /// flag stays set for the next load.
        /// </summary>
        public void NextPage()
        {
            this.isNextPage = true;
            LoadInternal(false);
        }

        /// <summary>
        /// With switchFeed, the queued stories go ahead of the current feed and the first PageSize
        /// posts of that sequence overwrite Feed. For example, 3 queued stories over 25 feed posts
        /// leave the 3 stories and the 22 newest older posts. Without it, the queue is just
        /// dropped.
        /// </summary>
        public void ResetNewStories(bool switchFeed)
        {
            this.NewStoriesCount = 0;
            if (switchFeed)
            {
                MergePosts(NewStories.Concat(Feed).Take(PageSize).ToObservableCollection(), true);
            }
            else
            {
                NewStories.Clear();
            }
            
        }

        /// <summary>
        /// Clears only the in-memory lists; the memory and disk caches keep their contents until
        /// the next UpdateCache.
        /// </summary>
        public void Reset()
        {
            if (this.Feed != null)
            {
                this.Feed.Clear();
            }
            if (this.NewStories != null)
            {
                this.NewStories.Clear();
            }
            this.NewStoriesCount = 0;
        }

        /// <summary>
        /// Uses the caches only to choose the request type: a missing or expired cache forces a
        /// full refresh, and otherwise the request looks for posts newer than the first one in
        /// Feed. The task gets true when the merge finishes and false on a parse or web failure, or
        /// it faults with the web error when RaiseExceptions is set.
        /// </summary>
        public Task<bool> AwaitLoad(bool isRefresh = false)
        {
            IsFullRefresh = isRefresh;
            bool isExpired;
            bool cacheExists;
            cacheExists = Cache.Current.TryGet(CacheKey, out cacheData, out isExpired);
            DateTime lastSaved;
            // The disk file is read only when memory has no entry and reported no expiry; an
            // expired memory entry already forces a full refresh.
            if (!isExpired && !cacheExists)
            {
                cacheExists = IsoStorageFileExtensions.TryReadCache(string.Format("Feed_{0}_{1}", FeedType, UserId), LoggedInUserId, out diskCache, out lastSaved, out isExpired);
            }
            if (isExpired || !cacheExists)
                IsFullRefresh = true;
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            LoadFromWeb(tcs);
            return tcs.Task;
        }

        /// <summary>
        /// Turns startDate into a Unix-time string and marks a date-based page, so GetQueries asks
        /// for posts from that point unless IsFullRefresh is still set.
        /// </summary>
        public Task<bool> AwaitLoad(DateTime startDate, int limit)
        {
            nativeFeedLastEpochCreatedTime = DateHelper.ConvertToUnixTime(startDate);
            nativeFeedLimit = limit;
            isNativeFeedNextPage = true;

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            LoadFromWeb(tcs);
            return tcs.Task;
        }

        /// <summary>
        /// A null response or a false Result counts as a failed delete; onComplete gets the outcome
        /// and whether the error was already handled, invoked on the UI thread.
        /// </summary>
        public void DeletePost(string postId, Action<bool, bool> onComplete)
        {
            FacebookData.Current.Delete<BooleanResponse>(postId, ((r, e, errorHandled) => OnDeleteComplete(r != null && r.Result, postId, e, errorHandled, onComplete)));
        }

        public void OnDeleteComplete(bool result, string postId, Exception error, bool errorHandled, Action<bool, bool> uiCallback)
        {
            // A successful delete removes the post from Feed on the UI thread, invalidates the
            // people hub copy of this user's feed and rewrites both caches before reporting
            // success.
            if (error == null && result != false)
            {
                // The try covers the lookup and the queueing of the UI work; a failure there is
                // logged and reported as false.
                try
                {
                    var deletedPost = this.Feed.FirstOrDefaultSafe(item => item.PostId == postId);
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (deletedPost != null)
                        {
                            PeopleHubHelper.InvalidateFeed(UserId);
                            Feed.Remove(deletedPost);
                            UpdateCache();
                        }
                        if (uiCallback != null)
                        {
                            uiCallback(true, errorHandled);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (uiCallback != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            uiCallback(false, errorHandled);
                        });
                    }
                }
                
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }

                // Failures log the error when there is one and report false on the UI thread.
                if (uiCallback != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        uiCallback(false, errorHandled);
                    });
                }
            }

            
        }

        #region Feed Loading

        /// <summary>
        /// Chooses between showing cached posts, fetching from the web and a cheaper check for
        /// newer posts. A first load shows the memory cache, or else the disk cache, before
        /// deciding; a refresh or a next page skips both caches.
        /// </summary>
        private void LoadInternal(bool isRefresh)
        {
            // We bail at the beginning of further processing since we cannot possibly change state if we're already loading a feed.
            if (this.IsLoading)
            {
                return;
            }

            this.Status = string.Empty;
            this.StatusFooter = string.Empty;

            bool isExpired = false, isFirstLoadCacheDataRetrieved = false;

            // feedIsEmpty is true when Feed already holds at least one post; when it is false, the
            // load below becomes a full refresh.
            bool feedIsEmpty = Feed != null && Feed.Any();
            cacheData = null;
            diskCache = null;
            if (!isNextPage && !isRefresh)
            {
                if (Cache.Current.TryGet(this.CacheKey, out cacheData, out isExpired))
                {
                    // Memory-cache posts are merged, not assigned, with dataWasRestored set, so
                    // posts already on screen stay and DataWasRestored becomes true.
                    MergePosts(cacheData, false, false, true);
                    isFirstLoadCacheDataRetrieved = true;
                    // From here on, feedIsEmpty reflects the cached content rather than the
                    // previous Feed.
                    feedIsEmpty = cacheData != null && cacheData.Any();
                }
                else
                {
                    DateTime lastSave;
                    if (IsoStorageFileExtensions.TryReadCache(string.Format("Feed_{0}_{1}", FeedType, UserId), LoggedInUserId, out diskCache, out lastSave, out isExpired))
                    {
                        // The disk copy replaces the Feed collection itself, which raises Feed's
                        // change notification so bindings pick up the new list.
                        this.Feed = diskCache.ToLLSObservableCollection();
                        DataWasRestored = true;
                        isFirstLoadCacheDataRetrieved = true;
                        feedIsEmpty = Feed != null && Feed.Any();
                        // Adding feed to the cache because once this data is read from disk
                        // we want to cache it in memory for future use.
                        Cache.Current.Set(string.Format("Feed_{0}_{1}", FeedType, UserId), Feed, lastSave);

                        // If for some reason our timer didn't start (it will always have started
                        // when we told it to read from disk and when it read data from cache), 
                        // make sure to stop the timer here (information will just be dumped in debug window).
                        PerformanceTimer.StopTimingScenario(TimerScenario.FirstLoadFromMemCache);
                        PerformanceTimer.StopTimingScenario(TimerScenario.AppActiveToFeedReady);
                        PerformanceTimer.StopTimingScenario(TimerScenario.TilesLoadedToAppActive);
                        PerformanceTimer.StopTimingScenario(TimerScenario.NavigationToAppActive);
                    }
                }
            }
            
            // True only when a cache read reported expiry but neither cache supplied posts, and
            // this is not a refresh.
            bool loadFromCacheFirst = isExpired && !isFirstLoadCacheDataRetrieved && !isRefresh;

            // If we expire the cache, we need to pull a full refresh down, if that didn't
            // already happen.
            IsFullRefresh = loadFromCacheFirst || !feedIsEmpty ? true : isRefresh;

            // IsFullRefresh is true in that expiry case or when there are no posts, and otherwise
            // follows isRefresh. For example, a first load with 10 fresh cached posts gives false
            // and only checks for newer posts, while an empty cache gives true and drops any
            // queued new stories.
            if (IsFullRefresh)
                ResetNewStories(false);
            
            // An expired cache or a next page also goes to the web without a full refresh.
            // LoadFromWeb sets up auto-refresh and clears the group flag in its own callback,
            // hence the early return.
            if (IsFullRefresh || isNextPage || isExpired)
            {
                LoadFromWeb();
                return;
            }
            else
            {
                // CheckForNewPosts leaves IsLoading alone and merges without overwriting, so
                // cached posts stay visible while newer ones are queued or inserted.
                CheckForNewPosts(null);
                SetupAutoRefresh();
            }

            // Reached only on the cache path; the web path clears this flag once its results
            // arrive.
            if (groupVm != null)
                groupVm.IsFullRefresh = false;
        }

        /// <summary>
        /// Uses the same key format as the disk file and UpdateCache, for example Feed_Home
        /// followed by an underscore and the user id, so each feed type and user gets its own
        /// entry.
        /// </summary>
        public string CacheKey
        {
            get
            {
                return string.Format("Feed_{0}_{1}", FeedType, UserId);
            }
        }

        /// <summary>
        /// ViewPortCacheKey is used as a format string with {0} for FeedType and {1} for UserId.
        /// When it is empty or the file can't be read, default(T) is returned.
        /// </summary>
        public T LoadState<T>() where T : IBinarySerializable, new()
        {
            T viewData = default(T);
            if (!string.IsNullOrEmpty(ViewPortCacheKey))
            {
                DateTime recentDateTime;
                bool isExpired = false;
                T viewDataTemp;
                if (IsoStorageFileExtensions.TryReadCache(string.Format(ViewPortCacheKey, FeedType, UserId), LoggedInUserId, out viewDataTemp, out recentDateTime, out isExpired))
                {
                    viewData = viewDataTemp;
                }
            }
            return viewData;
        }

        /// <summary>
        /// Returns the PostId for Post items and null for anything else, matching the ids
        /// LoadDataItem looks up.
        /// </summary>
        public string GetItemID(object dataItem)
        {
            string dataID = null;
            if (dataItem != null)
            {
                if (dataItem is Post)
                {
                    dataID = (dataItem as Post).PostId;
                }
            }
            return dataID;
        }

        /// <summary>
        /// Finds the post now in Feed with that id, or null if it has since been removed.
        /// </summary>
        public object LoadDataItem(string dataID)
        {
            var newPost = this.Feed.FirstOrDefaultSafe(p => p.PostId == dataID);

            return newPost;
        }

        /// <summary>
        /// IndexOf finds the post through the collection's equality comparison. When it isn't found
        /// nothing is replaced, but both caches are still rewritten.
        /// </summary>
        public void SetDataItem(Post post)
        {
            // Determine the index of the new post within the existing feed contents
            // and update it with the modified post.
            int postIndex = this.Feed.IndexOf(post);
            if (postIndex > -1)
            {
                this.Feed[postIndex] = post;
            }

            UpdateCache();
        }

        /// <summary>
        /// Writes under the same formatted key LoadState reads, expiring after the user's cache
        /// lifetime setting; nothing is saved when ViewPortCacheKey is empty.
        /// </summary>
        public void SaveState(IBinarySerializable viewData)
        {
            if (!string.IsNullOrEmpty(ViewPortCacheKey))
            {
                IsoStorageFileExtensions.WriteCache(string.Format(ViewPortCacheKey, FeedType, UserId), viewData, TimeSpan.FromMinutes(AppAndUserSettings.UserSettings.CacheExpirationInMinutes), LoggedInUserId);
            }
        }

        /// <summary>
        /// With IsFullRefresh false and no page flag set, GetQueries anchors this request at the
        /// newest post in Feed. The callback runs only after the merge has been awaited.
        /// </summary>
        private void CheckForNewPosts(Action completedCallback)
        {
            if (IsLoading)
            {
                return;
            }

            List<FqlMultiQueryInfo> query = GetQueries();

            FacebookData.Current.Multiquery(query, async (results, error) =>
            {
                await ProcessNewPosts(results, error);

                if (completedCallback != null)
                    completedCallback();
            }, GetMigrationSettings(FeedType));
        }

        /// <summary>
        /// Merges without overwriting or deleting, so posts missing from a check stay in Feed. A
        /// failure sets DataLoadFailed only when Feed is empty, so a failed background check does
        /// not hide posts already shown.
        /// </summary>
        private async Task ProcessNewPosts(List<object> results, Exception error)
        {
            if (error == null)
            {
                try
                {
                    var query = FeedHelper.JoinQueryResults(results, FeedType, UserId, ShowAttachmentAndThumbnail, false);
                    var newPosts = query.ToObservableCollection();
                    // MergeNewStories is read at merge time: true inserts newer posts into Feed,
                    // and false queues them in NewStories.
                    await MergePosts(newPosts, false, false, false, MergeNewStories);
                    DataLoadFailed = false;
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());

                    if (!Feed.Any())
                    {
                        DataLoadFailed = true;
                    }
                }
            }
            else
            {
                Log.Write(error.ToString());

                if (!Feed.Any())
                {
                    DataLoadFailed = true;
                }
            }
        }

        /// <summary>
        /// Only RecentActivity gets an extra request parameter, a migrations_override JSON object
        /// enabling recent_activity. Every other type gets null, which SetupAutoRefresh turns into
        /// an empty dictionary.
        /// </summary>
        internal static List<KeyValuePair<string, string>> GetMigrationSettings(FeedType feedType)
        {
            if (feedType == FeedType.RecentActivity)
            {
                var recentActivityOverrideSettings = new KeyValuePair<string, string>("migrations_override", @"{""recent_activity"":true}");
                var migrationSettings = new List<KeyValuePair<string, string>>
                    {
                        recentActivityOverrideSettings
                    };
                return migrationSettings;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the multi-query for the current flags and handles its result in one callback:
        /// parse and merge on success, set the matching failure state, or fall back to the Home
        /// feed. A supplied tcs is completed by MergePosts on success, here on failure, or by the
        /// retried call after a fallback.
        /// </summary>
        private void LoadFromWeb(TaskCompletionSource<bool> tcs = null)
        {
            if (this.Feed.Count == 0)
            {
                Status = StringLibrary.MessageLoading;
            }

            if (isNextPage)
            {
                IsPaginating = true;
                RaisePropertyChanged(() => IsPaginating);
            }

            IsLoading = true;
            // Clearing ScheduledDataRequest lets SetupAutoRefresh, which builds a request only
            // when none exists, create one with queries for the updated Feed after this load.
            ScheduledDataRequest = null;

            List<FqlMultiQueryInfo> query = GetQueries();

            FacebookData.Current.Multiquery(query, async (results, error) =>
            {
                // The flag is read when results arrive, so a change made while the request was in
                // flight still applies.
                bool mergeNewStories = MergeNewStories;
                // Cleared before any merge or retry, so LoadInternal and CheckForNewPosts are no
                // longer turned away by their IsLoading guards.
                IsLoading = false;
                bool switchToFallback = false;

                if (error == null)
                {
                    try
                    {
                        var posts = FeedHelper.JoinQueryResults(results, FeedType, UserId, ShowAttachmentAndThumbnail, IsSocialExtensibility).ToObservableCollection();

                        // IsFullRefresh makes the merge clear Feed and replace it with these
                        // posts; otherwise they are merged in. The tcs is completed inside the
                        // merge.
                        await MergePosts(posts, IsFullRefresh, false, false, mergeNewStories, tcs);
                        this.DataLoadFailed = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.ToString());
                        // A failed page only shows a footer message and keeps the loaded posts;
                        // any other failure sets DataLoadFailed.
                        if (isNextPage)
                        {
                            this.StatusFooter = StringLibrary.MessageLoadFailed;
                            this.isNextPage = false;
                            this.IsPaginating = false;
                            RaisePropertyChanged(() => IsPaginating);
                        }
                        else
                        {
                            DataLoadFailed = true;
                        }

                        if (tcs != null)
                        {
                            tcs.TrySetResult(false);
                        }
                    }

                }
                else
                {
                    // Error code 1 with this exact message is taken to mean recent activity is
                    // unavailable. It triggers the fallback only on the RecentActivity feed, and
                    // then no error is shown and tcs is left for the retry.
                    if (error is FacebookRestException)
                    {
                        var frEx = error as FacebookRestException;

                        // The specific error "An unknown error occurred" indicates that the recent activity isn't available for the user.
                        if (frEx.ErrorCode == "1" && frEx.Message == "An unknown error occurred")
                        {
                            switchToFallback = FeedType == FeedType.RecentActivity;
                        }
                    }

                    Log.Write(error.ToString());

                    // Only show error messages if there wasn't any new data and we're not loading the next page (where we should just ignore the error).
                    if (!switchToFallback)
                    {
                        if (isNextPage)
                        {
                            this.StatusFooter = StringLibrary.MessageLoadFailed;
                            this.isNextPage = false;
                            this.IsPaginating = false;
                            RaisePropertyChanged(() => IsPaginating);
                        }
                        else
                        {
                            DataLoadFailed = true;
                        }

                        if (tcs != null)
                        {
                            // With RaiseExceptions set, the awaiting caller gets the web error as
                            // an exception; otherwise the task returns false.
                            if (this.RaiseExceptions)
                            {
                                tcs.SetException(error);
                            }
                            else
                            {
                                tcs.SetResult(false);
                            }
                        }
                    }
                }

                // FeedType changes before the retry, so GetQueries and GetMigrationSettings build
                // a Home request with no override. IsFullRefresh and the page flags carry over
                // unchanged.
                if (switchToFallback)
                {
                    // Reverting back to the default feed because the recent activity feed is not available.
                    this.FeedType = FeedType.Home;

                    // Re-calling LoadFromWeb with the same tcs from the previous scenario.
                    LoadFromWeb(tcs);
                    return;
                }
                else
                {
                    // Runs after success and after an ordinary failure alike, so the next load
                    // starts as a normal check unless IsFullRefresh is set again, and auto-refresh
                    // is set up either way.
                    this.IsFullRefresh = false;
                    this.isNativeFeedNextPage = false;

                    if (this.groupVm != null)
                        this.groupVm.IsFullRefresh = false;

                    SetupAutoRefresh();
                }

            }, GetMigrationSettings(FeedType));

        }

        /// <summary>
        /// Creates at most one scheduled request, and only for the signed-in user's Home or
        /// RecentActivity feed. The queries are built now, so they carry the newest post's time as
        /// of this call; LoadFromWeb clears the request so it is rebuilt.
        /// </summary>
        private void SetupAutoRefresh()
        {
            // Establish the auto-refresh scheduling.
            if (FeedType == FeedType.Home || FeedType == FeedType.RecentActivity)
            {
                // Only the home/RA and my profile feeds will have the scheduled refreshes established.
                if (UserId == LoggedInUserId && ScheduledDataRequest == null)
                {
                    var requestFrequency = ScheduledRequestFrequency.Fivish;
                    List<KeyValuePair<string, string>> migrationSettings = GetMigrationSettings(FeedType);
                    // A null settings list becomes an empty dictionary. ToDictionary would throw
                    // on a repeated key, which the single-entry list can't contain.
                    Dictionary<string, string> migrationSettingsDict = (migrationSettings ?? new List<KeyValuePair<string, string>>()).ToDictionary(argument => argument.Key, argument => argument.Value);
                    var autoRefreshCheck = new ScheduledMultiqueryRequest(GetQueries(), requestFrequency, migrationSettingsDict);
                    ScheduledDataRequest = autoRefreshCheck;
                }
            }
        }

        /// <summary>
        /// Scheduled results go through the same merge as a manual check. Results with an error or
        /// no data are skipped, and the base handler runs in every case.
        /// </summary>
        protected override async void OnScheduledResultsReady(object sender, ScheduledRequestCompleteEventArgs autoRefreshArgs)
        {
            if (autoRefreshArgs.Data != null && autoRefreshArgs.Error == null)
            {
                await ProcessNewPosts(autoRefreshArgs.Data as List<object>, autoRefreshArgs.Error);
            }

            base.OnScheduledResultsReady(sender, autoRefreshArgs);
        }

        #endregion

        #region Join Query Results

        /// <summary>
        /// Expects the results in a fixed order: posts, actor profiles, target profiles, tagged
        /// users, tagged places and photo sources; any other order fails the casts with
        /// InvalidCastException. The joins are left outer joins, so a post whose actor or target
        /// has no profile is kept with a null user, while a repeated profile id yields the post
        /// twice.
        /// </summary>
        internal static List<Post> JoinQueryResults(List<object> results, FeedType feedType, string userId, bool showAttachmentAndThumbnail, bool isSocialAgent)
        {
            var queryResult = (List<Post>)results[0];

            var profiles = (List<User>)results[1];
            var taggedProfiles = (List<User>)results[2];
            var taggedUsersResult = (List<User>)results[3];
            var taggedPlacesResult = (List<Place>)results[4];
            var photoImages = (List<PhotoSource>)results[5];

            // Join explicit profile outputs with current posts.
            var query = from m in queryResult
                        join x in profiles on m.ActorId equals x.UserId into joinedUsers
                        from joinedUser in joinedUsers.DefaultIfEmpty()

                        join t in taggedProfiles on m.TargetId equals t.UserId into joinedTargetUsers
                        from joinedTargetUser in joinedTargetUsers.DefaultIfEmpty()

                        select FillOutPost(m, joinedUser, joinedTargetUser, taggedUsersResult, taggedPlacesResult, photoImages, feedType, userId, showAttachmentAndThumbnail, isSocialAgent);

            //Filter out any results that will cause us to bomb out at unexpected points (e.g. the json post object is null).
            return query.Where(x => !string.IsNullOrEmpty(x.FromId)
                                         && x.Attachment.ObjectType != "question" //Do not show QUESTION posts
                                         && x.IsValid).ToList();
        }

        /// <summary>
        /// Thin wrapper that calls PostHelper.FillOutPost with its extra flag set to false.
        /// </summary>
        private static Post FillOutPost(Post post, User user, User targetUser, List<User> taggedUsers, List<Place> taggedPlaces, List<PhotoSource> photoImages, FeedType feedType,
                                     string userId, bool showAttachmentAndThumbnail, bool isSocialAgent)
        {
            return PostHelper.FillOutPost(post, user, targetUser, taggedUsers, taggedPlaces, photoImages, feedType, userId, showAttachmentAndThumbnail, false, isSocialAgent);
        }

        /// <summary>
        /// Picks one of three request shapes. A full refresh asks for the latest posts with no time
        /// anchor. A page asks, as a non-full request, from the OrderByEpoch of the last post in
        /// Feed or from the date given to AwaitLoad. Otherwise the request is flagged full but
        /// anchored at the first, newest post, and an empty Feed gives an empty anchor.
        /// </summary>
        private List<FqlMultiQueryInfo> GetQueries()
        {
            List<FqlMultiQueryInfo> query = null;

            int pageSize = PageSize;

            bool isFullRefresh;
            string lastEpochCreatedTime;
            // IsFullRefresh is checked before the page flags, so a page asked for during a full
            // refresh fetches the latest posts instead.
            if (this.IsFullRefresh)
            {
                isFullRefresh = true;
                lastEpochCreatedTime = string.Empty;
            }
            else if (this.isNextPage || isNativeFeedNextPage)
            {
                isFullRefresh = false;
                if (this.isNextPage)
                {
                    var last = this.Feed.LastOrDefaultSafe();
                    lastEpochCreatedTime = last == null ? string.Empty : last.OrderByEpoch;
                }
                else
                {
                    lastEpochCreatedTime = nativeFeedLastEpochCreatedTime;
                    pageSize = nativeFeedLimit;
                }
            }
            else
            {
                isFullRefresh = true;
                pageSize = PageSize;
                var first = this.Feed.FirstOrDefaultSafe();
                lastEpochCreatedTime = first == null ? string.Empty : first.OrderByEpoch;
            }

            query = FqlQueries.GetFeed(FeedType, UserId, pageSize, lastEpochCreatedTime, isFullRefresh, IsSocialExtensibility);

            return query;
        }

        #endregion



        /// <summary>
        /// Overwriting clears Feed and NewStories on the UI thread and repeats the merge with
        /// deleteMissingPosts set, so every incoming post counts as new and is appended in the
        /// order received. Without a tcs, that repeat also resets dataWasRestored and
        /// _mergeNewStories to false.
        /// </summary>
        private async Task MergePosts(ObservableCollection<Post> posts, bool overwriteFeed, bool deleteMissingPosts = false, bool dataWasRestored = false, bool _mergeNewStories = false, TaskCompletionSource<bool> tcs = null)
        {
            if (overwriteFeed)
            {
                await ExecuteOnUIThread(() => 
                {
                    Feed.Clear();
                    ResetNewStories(false);
                });

                if (tcs != null)
                {
                    await MergePosts(posts, false, true, dataWasRestored, _mergeNewStories, tcs);
                }
                else
                {
                    await MergePosts(posts, false, true, false, false, null);
                }
                
            }
            else
            {
                // New posts are those whose PostId is not yet in Feed. This list is built before
                // the UI-thread step, against Feed as it is at this point.
                var newPosts = posts.Select(p => new {p, oldPosts = Feed.Select(oldPost => oldPost.PostId)})
                                            .Where(p => !p.oldPosts.Contains(p.p.PostId))
                                            .Select(p => p.p).ToList();

                // A post already in Feed is replaced only when something shown has changed: a
                // later UpdatedTime, different comment or like counts, or different message or
                // relative-time text.
                var updatedItems = (from post in posts
                    join currentPost in Feed on post.PostId equals currentPost.PostId
                    select new {p = post, currentPost = currentPost})
                    .Where(p =>
                        // There isn't a huge reason to check on Post.CanLike, Post.CanComment, Post.UserLikes, 
                        // these things happen so rarely that the only real side effect of adding them is a 
                        // performance hit.
                        // Post.ParentPostId and Post.RelatedObjectId are update calls - no need to refresh
                        p.p.UpdatedTime > p.currentPost.UpdatedTime ||
                        p.p.CommentCount != p.currentPost.CommentCount ||
                        p.p.LikeCount != p.currentPost.LikeCount ||
                        string.Compare(p.p.DisplayMessage, p.currentPost.DisplayMessage, StringComparison.Ordinal) != 0 ||
                        string.Compare(p.p.RelativeCreatedTime, p.currentPost.RelativeCreatedTime, StringComparison.Ordinal) != 0)
                    .Select(p => p.p).ToList();

                var deletedItems = new List<Post>();

                // Posts in Feed that are absent from the incoming set are removed only when
                // deleteMissingPosts is set.
                if (deleteMissingPosts)
                {
                    deletedItems = Feed.Select(p => new { p, newPostIds = posts.Select(newPost => newPost.PostId) })
                                            .Where(p => !p.newPostIds.Contains(p.p.PostId))
                                            .Select(p => p.p).ToList();
                }

                await ExecuteOnUIThread(() => 
                {
                    Status = string.Empty;
                    StatusFooter = string.Empty;
                    // The count is changed on a local copy and written back once, so bindings see
                    // a single change.
                    var newStoriesCount = NewStoriesCount;
                    foreach (var newPost in newPosts)
                    {
                        // The first post in Feed older than the new one marks where it belongs; if
                        // there is none, the new post is older than everything and is appended.
                        // For example, with Feed at times 10 and 8, a post at 9 finds 8 and goes
                        // before it or into NewStories, while a post at 7 is appended.
                        var oldPost = Feed.FirstOrDefaultSafe(item => item.OrderByDateTime < newPost.OrderByDateTime);
                            
                        if (oldPost != null)
                        {
                            // Removing an earlier copy of the same post from NewStories keeps the
                            // queue free of duplicates. A story found again by the next check is
                            // removed and re-added, so the count changes by 1 - 1 = 0.
                            int removals = NewStories.Remove(p => p.PostId == newPost.PostId);
                            if (_mergeNewStories)
                            {
                                Feed.Insert(Feed.IndexOf(oldPost), newPost);
                                newStoriesCount -= removals;
                            }
                            else
                            {
                                NewStories.Add(newPost);
                                newStoriesCount = newStoriesCount + 1 - removals;
                            }
                        }
                        else
                        {
                            Feed.Add(newPost);
                        }

                        
                    }

                    // During paging only new posts are added; updates, deletions and the count are
                    // left to the next check, and the paging flags are cleared.
                    if (!isNextPage)
                    {
                        // The count is written back only when something new arrived.
                        if (newPosts.Count > 0)
                        {
                            this.NewStoriesCount = newStoriesCount;
                        }
                        foreach (var updatedPost in updatedItems)
                        {
                            var feedPost = Feed.FirstOrDefaultSafe(p => p.PostId == updatedPost.PostId);
                            if (feedPost != null)
                            {
                                var feedIndex = Feed.IndexOf(feedPost);
                                Feed[feedIndex] = updatedPost;
                            }
                        }

                        foreach (var deletedItem in deletedItems)
                        {
                            Feed.Remove(deletedItem);
                        }
                    }
                    else
                    {
                        this.isNextPage = false;
                        this.IsPaginating = false;
                        RaisePropertyChanged(() => IsPaginating);
                    }
                    //set changes for Post where ParentPostId not null.
                    var updatedParentPosts = Feed.Where(p => !string.IsNullOrEmpty(p.ParentPostId)).ToList();
                    // Each post with a ParentPostId is attached once to its parent's RelatedPosts,
                    // with media shown, and is removed from Feed whether or not the parent was
                    // found.
                    updatedParentPosts.ForEach(rp =>
                    {
                        var post = Feed.FirstOrDefaultSafe(p => p.PostId == rp.ParentPostId);
                        if (post != null)
                        {
                            if (post.RelatedPosts == null)
                            {
                                post.RelatedPosts = new List<Post>();
                            }
                            if (post.RelatedPosts.All(p => p.PostId != rp.PostId))
                            {
                                rp.ShowMediaAttachments = true;
                                post.RelatedPosts.Add(rp); 
                            }
                           
                        }
                        Feed.Remove(rp);
                    });

                    // check whether the new stories is inserted into the middle of the first page, if so, the bottom should be trimmed accordlingy.
                    if (_mergeNewStories)
                    {
                        // Inserting stories into the first page can push it past PageSize, so the
                        // oldest posts at the end are dropped until 25 remain.
                        while (Feed.Count > PageSize)
                        {
                            Feed.RemoveAt(Feed.Count - 1);
                        }
                    }
                    

                    // Every merge sets DataWasRestored from its argument, so only merges of cached
                    // data leave it true.
                    this.DataWasRestored = dataWasRestored;

                    if (tcs != null)
                    {
                        // Completes the awaiting load with true once Feed holds the merged posts.
                        tcs.SetResult(true);
                    }

                    PerformanceTimer.StopTimingScenario(TimerScenario.FirstLoadFromMemCache);
                    PerformanceTimer.StopTimingScenario(TimerScenario.AppActiveToTilesLoadStart);
                    PerformanceTimer.StopTimingScenario(TimerScenario.AppActiveToTilesLoadDuration);
                    PerformanceTimer.StopTimingScenario(TimerScenario.AppActiveToFeedReady);
                    PerformanceTimer.StopTimingScenario(TimerScenario.TapToStart);
                    PerformanceTimer.StopTimingScenario(TimerScenario.TilesLoadedToAppActive);
                    PerformanceTimer.StopTimingScenario(TimerScenario.NavigationToAppActive);
                
                });
                // Both caches are rewritten from the merged Feed after the UI step of every
                // non-overwrite merge.
                UpdateCache();
            }
        }

        /// <summary>
        /// Writes Feed to the disk file with the user's cache lifetime and stores the collection in
        /// the memory cache under the same key. It also clears the paging flags, which ends a page
        /// even when called from a delete or an item update.
        /// </summary>
        private void UpdateCache()
        {
            IsoStorageFileExtensions.WriteCache(string.Format("Feed_{0}_{1}", FeedType, UserId), Feed.ToList(), TimeSpan.FromMinutes(AppAndUserSettings.UserSettings.CacheExpirationInMinutes), LoggedInUserId);
            Cache.Current.Set(string.Format("Feed_{0}_{1}", FeedType, UserId), Feed);

            isNextPage = false;
            IsPaginating = false;
        }

        #endregion
    }
}
