/*
 * Presents a Facebook feed as date-range groups, using a memory cache, a per-user storage cache
 * and FQL multiqueries. A load first tries the caches by CacheKey. On a refresh, a miss, expired
 * cached data or expired groups, it fetches three years of posts and builds a GroupedFeed.
 * Otherwise it only asks for posts newer than the first cached post and holds them in newStories
 * until ResetNewStories merges them. Later pages are fetched per group, and every change to Feed
 * is written back to both caches.
 */
namespace Facebook.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Models;
    using Services;
    using Utils;
    using Facebook.Helpers;
    using Extensions;
    using Data.Helpers;

    public class TimelineFeedVm : LoadableViewModel
    {
        /// <summary>
        /// Page size for paging a group from its header or footer and for the per-group existence
        /// check.
        /// </summary>
        private const int PageSize = 10;
        /// <summary>
        /// Batch size for the initial load, the new-post check and groups found to have items.
        /// </summary>
        private const int LoadSize = 25;

        /// <summary>
        /// Posts found by CheckForNewPosts and not yet shown; NewStoriesCount reports their count
        /// until ResetNewStories clears them.
        /// </summary>
        private readonly List<Post> newStories = new List<Post>();
        private GroupedFeed feed;

        public string CacheKey
        {
            // The key combines type, source and filter, so each combination has its own cache
            // entry; with FeedSourceId "42" it is Feed_{FeedType}_42-{PostFilter}.
            get { return string.Format("Feed_{0}_{1}", FeedType, FeedSourceId + "-" + PostFilter); }
        }

        public GroupedFeed Feed
        {
            get
            {
                return this.feed;
            }

            private set
            {
                // Only HasItems is raised here; callers raise Feed themselves after assigning it.
                this.feed = value;
                this.RaisePropertyChanged(() => this.HasItems);
            }
        }

        public string FeedSourceId { get; set; }

        public FeedType FeedType { get; set; }

        public bool HasItems
        {
            get
            {
                if (this.Feed == null)
                {
                    return false;
                }

                // True as soon as any group holds items; a feed made only of empty groups counts
                // as empty.
                return this.Feed.Any(group => group.HasItems);
            }
        }

        public PostFilter PostFilter { get; set; }

        public int NewStoriesCount
        {
            get
            {
                return this.newStories.Count;
            }
        }

        public User UserProfile { get; private set; }

        public DateTime? LastRequestedDateTime { get; set; }

        public bool IsSocialExtensibility { get; set; }

        public override void Load(bool isRefresh)
        {
            // Not awaited; AwaitLoad catches and logs its own exceptions.
            this.AwaitLoad(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
        }

        public ObservableCollection<Post> PostsForAsyc { get; set; }

        public Task<bool> AwaitLoad(DateTime endDate, DateTime startDate, int limit)
        {
            // Bridges the callback-based GetDataFromWeb to a Task.
            var tcs = new TaskCompletionSource<bool>();
            // Load data from cache first
            bool fromCache = this.TryLoadFromCache();
            // With unexpired cached data the task completes with true at once and PostsForAsyc is
            // left unchanged.
            if (!fromCache)
            {
                // AwaitLoad data from web immediately once read from cache
                this.GetDataFromWeb(
                    startDate,
                    endDate,
                    limit,
                    (List<Post> posts, Exception exception) =>
                        {
                            if (exception == null)
                            {
                                this.PostsForAsyc = posts.ToObservableCollection();
                                tcs.SetResult(true);
                            }
                            else
                            {
                                tcs.SetException(exception);
                            }
                    });
            }
            else
            {
                tcs.SetResult(true);
            }

            return tcs.Task;
        }

        public void GetDataFromWeb(DateTime startDate, DateTime endDate, int limit, Action<List<Post>, Exception> successCallback)
        {
            // Get from web
            FacebookData.Current.Multiquery(FqlQueries.GetFeed(this.FeedType, this.FeedSourceId, limit, startDate.ConvertToUnixTime(), endDate == DateTime.MinValue ? string.Empty : endDate.ConvertToUnixTime(), this.PostFilter, LastRequestedDateTime.HasValue && LastRequestedDateTime.HasValue ? LastRequestedDateTime.Value.ConvertToUnixTime() : string.Empty, IsSocialExtensibility), (List<object> results, Exception error) =>
            {
                // Cleared on both success and error, before the results are handled.
                this.IsLoading = false;

                if (error == null)
                {
                    // Result set 6 of the multiquery may carry user rows; UserProfile is set only
                    // when exactly one user matches FeedSourceId.
                    List<Post> posts = FeedVm.JoinQueryResults(results, this.FeedType, this.FeedSourceId, true, this.IsSocialExtensibility);

                    if (results.Count > 6 && results[6] is List<User>)
                    {
                        var users = results[6] as List<User>;

                        if (users.Count == 1 && users.First().UserId == this.FeedSourceId)
                        {
                            this.UserProfile = users.First();
                        }
                    }

                    if (posts != null)
                    {
                        successCallback(posts, null);
                    }
                }
                else
                {
                    Log.Write(error.ToString());

                    // If there was an error and only cached data was loaded, mark the failure so we can trigger a reload on new navigation
                    if (this.Feed == null || !this.Feed.Any())
                    {
                        // A feed that already has groups keeps DataLoadFailed unchanged, so cached
                        // content stays in use.
                        this.DataLoadFailed = true;
                    }

                    successCallback(null, error);
                }
            }, FeedVm.GetMigrationSettings(this.FeedType));
        }

        public async Task AwaitLoad(bool isRefresh)
        {
            // Re-entry guard: a load already in progress makes this call return without doing
            // anything.
            if (this.IsLoading)
            {
                return;
            }

            try
            {
                this.IsLoading = true;


                // Load data from cache first
                bool cachedDataWasLoaded = this.TryLoadFromCache();

                // The cache alone is used only when it loaded, is not expired and none of its
                // groups have expired; every other case rebuilds the feed from the web.
                if (isRefresh || !cachedDataWasLoaded || this.Feed == null || this.Feed.GroupsExpired())
                {
                    // Load the last three years of data immediately
                    var endDate = DateTime.Now + TimeOffsetHelper.TimeOffset;
                    // The start is three years before the local time, without the offset that is
                    // applied to the end date.
                    var startDate = DateTime.Now.AddYears(-3);

                    await this.InitialLoad(startDate, endDate, LoadSize);
                }
                else
                {
                    // Only check for any new posts, otherwise use cached data
                    await this.CheckForNewPosts();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                // Marks the failure so a later navigation can retry the load.
                this.DataLoadFailed = true;
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        public async Task LoadPageForGroup(PostDateRangeGroup group, GroupItemType type)
        {
            try
            {
                this.IsLoading = true;
                // A footer always fetches the group's next page; a header fetches only when its
                // group is still empty. Other item types do nothing.
                switch (type)
                {
                    case GroupItemType.Footer:
                        await this.LoadGroupFromWeb(group, PageSize);
                        break;

                    case GroupItemType.Header:
                        // Load next group
                        if (!group.HasItems)
                        {
                            await this.LoadGroupFromWeb(group, PageSize);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                this.DataLoadFailed = true;
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        public async Task ResetNewStories(bool switchFeed)
        {
            if (switchFeed)
            {
                // Limit the list of items shown
                if (this.newStories.Count > 20)
                {
                    // Above 20 new stories the first group is emptied first, so only the new batch
                    // stays there rather than a mix.
                    this.Feed[0].Clear();
                }

                this.Feed[0].Key = string.Empty;
                this.Feed.AddPosts(this.newStories, this.Feed[0]);
                // Persists the merged feed so the new stories survive a reload.
                this.AddToCache(this.Feed);
            }

            // Runs whether or not the stories were merged, so a false switchFeed simply discards
            // them.
            this.newStories.Clear();

            // Reset the visual status as well
            this.RaisePropertyChanged(() => this.NewStoriesCount);
        }

        public void DeleteCache()
        {
            Cache.Current.Invalidate(CacheKey);
            // Both caches are removed: the memory entry, then the stored copy for the logged-in
            // user.
            CacheKey.DeleteCache(LoggedInUserId);
        }

        public object LoadDataItem(string dataID)
        {
            object res = null;
            if (this.Feed != null)
            {
                foreach (var postDateRangeGroup in this.Feed)
                {
                    // Searches the groups in order and returns the first post whose PostId
                    // matches; null if none is found or Feed is null.
                    var result = postDateRangeGroup.FirstOrDefaultSafe(x => x.PostId == dataID);
                    if (result != null)
                    {
                        res = result;
                        break;
                    }
                }
            }

            return res;
        }

        public void SetDataItem(Post post)
        {
            if (this.Feed != null)
            {
                foreach (var postDateRangeGroup in this.Feed)
                {
                    // Finds the post by IndexOf, so it depends on Post equality, and replaces only
                    // the first match.
                    var index = postDateRangeGroup.IndexOf(post);
                    if (index > -1)
                    {
                        postDateRangeGroup[index] = post;
                        break;
                    }
                }
            }
        }

        private async Task InitialLoad(DateTime startDate, DateTime endDate, int limit)
        {
            var posts = await this.LoadDataFromWeb(startDate, endDate, limit);
            await ExecuteOnUIThread(() =>
            {
                // No posts still produces an empty GroupedFeed over the range, so HasItems is
                // false and a later load does not treat Feed as null; nothing is cached in that
                // case.
                if (posts.Count < 1)
                {
                    this.Feed = new GroupedFeed(new List<Post>(), endDate, startDate);
                }
                else
                {
                    // Build view with data
                    this.Feed = new GroupedFeed(posts, endDate, startDate);

                    // Save data in cache
                    this.AddToCache(this.Feed);

                    // Set up refresh
                    this.SetUpGroupsRefresh(posts);
                }

                this.RaisePropertyChanged(() => this.Feed);
            });

        }

        private async Task CheckForNewPosts()
        {
            try
            {
                // Needs at least one group, because the query window is anchored on the first
                // group.
                if (this.Feed != null && this.Feed.Count >= 1)
                {
                    var firstPost = this.Feed[0].FirstOrDefault();
                    var endDate = DateTime.Now + TimeOffsetHelper.TimeOffset;
                    // Starting one second after the first post's time excludes that post; an empty
                    // first group falls back to its own StartDate.
                    var startDate = firstPost == null ? this.Feed[0].StartDate : firstPost.CreatedTime.AddSeconds(1);
                    var posts = await this.LoadDataFromWeb(startDate, endDate, LoadSize);
                    // A non-empty result replaces any earlier unmerged batch instead of appending
                    // to it.
                    if (posts != null && posts.Count > 0)
                    {
                        this.newStories.Clear();
                        this.newStories.AddRange(posts);

                        this.RaisePropertyChanged(() => this.NewStoriesCount);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; unlike the other load paths, DataLoadFailed is not
                // set.
                Log.Write(ex.ToString());
            }
        }

        private async Task LoadGroupFromWeb(PostDateRangeGroup group, int limit)
        {
            var startDate = group.StartDate;
            // For a group that already has items, the upper bound moves to one second after its
            // last post, so the next page continues below the posts it already holds.
            var endDate = !group.HasItems ? group.EndDate : group.Last().CreatedTime.AddSeconds(1);
            var posts = await this.LoadDataFromWeb(startDate, endDate, limit);
            await ExecuteOnUIThread(() =>
            {
                // Merging, caching and notifying happen together on the UI thread so bound views
                // see a consistent Feed.
                this.Feed.AddPosts(posts, group);
                this.AddToCache(this.Feed);
                this.RaisePropertyChanged(() => this.Feed);
            });
        }

        private async Task<List<Post>> LoadDataFromWeb(DateTime startDate, DateTime endDate, int limit)
        {
            // Unlike GetDataFromWeb, this query never passes LastRequestedDateTime.
            var results = await FacebookData.Current.Multiquery(FqlQueries.GetFeed(this.FeedType, this.FeedSourceId, limit, startDate.ConvertToUnixTime(), endDate == DateTime.MinValue ? string.Empty : endDate.ConvertToUnixTime(), this.PostFilter, string.Empty, IsSocialExtensibility), FeedVm.GetMigrationSettings(this.FeedType));
            return results.JoinQueryResults(this.FeedType, this.FeedSourceId, true, this.IsSocialExtensibility);
        }

        private bool TryLoadFromCache()
        {
            // Initialised to expired, but each TryGet or TryReadCache call sets it, so the result
            // reflects the last cache consulted.
            bool expired = true;
            GroupedFeed cachedFeed;

            // Attempt to get from memory cache
            if (Cache.Current.TryGet(this.CacheKey, out cachedFeed, out expired))
            {
                // An expired memory entry is still assigned to Feed; only the return value reports
                // that it is stale.
                this.Feed = cachedFeed;
                this.RaisePropertyChanged(() => this.Feed);
            }
            else // Cache didn't contain the data we wanted. Let's query isolated storage
            {
                DateTime lastModified;
                if (this.CacheKey.TryReadCache(this.LoggedInUserId, out cachedFeed, out lastModified, out expired))
                {
                    this.Feed = cachedFeed;
                    // If the cache did have the feed, but it was expired we should still add it to memory cache because it will have new view states
                    Cache.Current.Set(this.CacheKey, this.Feed, lastModified);
                    this.RaisePropertyChanged(() => this.Feed);
                }
            }

            return !expired;
        }

        private void SetUpGroupsRefresh(IEnumerable<Post> posts)
        {
            // Check if groups have items
            var groupsToCheckForItems = this.Feed.GetGroupsAfterDate(posts.Last().CreatedTime);
            // Only groups after the oldest loaded post are checked, since the groups that post's
            // range covers already hold loaded posts.
            this.CheckGroupsForItems(groupsToCheckForItems);
        }

        // Groups generate prev/next links whether we have cached data (posts) or not
        // So this checks if each group has posts in it. If a group does have posts in it, then it makes the corresponding
        // prev/next link visible and pulls down posts for the group into memory cache
        private void CheckGroupsForItems(IEnumerable<PostDateRangeGroup> groupsToCheckForItems)
        {
            foreach (var group in groupsToCheckForItems)
            {
                // One query per group is started without waiting, so the callbacks can finish in
                // any order.
                FacebookData.Current.Query<List<Post>>(FqlQueries.CheckItemsExistInFeedGroup(this.FeedType, this.FeedSourceId, PageSize, group.StartDate.ConvertToUnixTime(), group.EndDate.ConvertToUnixTime(), this.PostFilter), (results, error) =>
                {
                    if (error != null)
                    {
                        Log.Write(error.ToString());
                        // On error the group stays hidden.
                        return;
                    }

                    if (results != null && results.Count > 0)
                    {
                        // This group has items 
                        // Load them from the data provider into memory, and then trigger prev/next link visibility
                        this.LoadGroupFromWeb(group, LoadSize);

                        ExecuteOnUIThread(() =>
                    {
                        // Make prev/next link visible
                        group.Visible = true;

                        // Overwrites the cached feed with the currently loaded data from memory
                        this.AddToCache(this.Feed);
                    });
                    }
                });
            }
        }

        private void AddToCache(GroupedFeed feed)
        {
            if (feed == null)
            {
                // A null feed is ignored, so neither cache is touched.
                return;
            }

            // Save to isolated storage
            string.Format(this.CacheKey).WriteCache((IBinarySerializable)feed, TimeSpan.FromMinutes(AppAndUserSettings.UserSettings.CacheExpirationInMinutes), this.LoggedInUserId);

            // Save to memory
            Cache.Current.Set(this.CacheKey, feed);
        }
    }
}
