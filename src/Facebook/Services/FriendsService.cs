/*
 * Keeps the signed-in user's friends, favourites, recent friends and online presence in memory as
 * bindable properties, filled from a per-user cache or from paged queries. A load runs on a
 * background task: it fetches friends and favourites in parallel, swaps all the lists together
 * under one lock, restores recent friends from the cache, resets the status strings and then
 * schedules an online-friends query. Scheduled results update presence on the existing friend
 * objects and rebuild the online grouping, but only once a load has recorded the user id. While
 * data comes from the web, IsFullRefresh and the status strings switch to loading so views can
 * show loading, empty or failure messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Common;
using Facebook.Data;
using Facebook.Data.Scheduling;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Utils;
using Facebook.ViewModels;
using Microsoft.Phone.Net.NetworkInformation;

namespace Facebook.Services
{
    /// <summary>
    /// Every constructor overwrites the static instance, so Current returns the most recently
    /// constructed service, or creates one on first access.
    /// </summary>
    public class FriendsService : LoadableViewModel
    {
        /// <summary>
        /// When the web returns fewer favourites than this, the list is topped up with plain
        /// friends until it reaches this count.
        /// </summary>
        private const int MinFavouriteFriends = 8;
        private static FriendsService friendsServiceInstance;
        /// <summary>
        /// Static lock that makes the list swaps in Load and InvalidateCache, and the presence
        /// update in RefreshOnlineFriends, exclusive of each other.
        /// </summary>
        private static readonly object Padlock = new object();

        private List<User> friendsWithCurrentUser = new List<User>();
        private List<User> friends = new List<User>();
        private List<User> recentFriends = new List<User>();

        private UsersByType onlineFriends = new UsersByType();
        private List<AlphaKeyGroup<User>> groupedFriends = new List<AlphaKeyGroup<User>>();

        private string friendsStatus;
        private string friendsWithCurrentUserStatus;
        private string recentFriendsStatus;

        /// <summary>
        /// Holds the id of the user whose load last succeeded; empty means nothing is loaded yet.
        /// Load skips all work while this equals LoggedInUserId, unless a refresh is asked for.
        /// </summary>
        private string initialLoadCompletedForUser = string.Empty;
        private bool isFullRefresh;
        
        public FriendsService()
        {
            friendsServiceInstance = this;
        }

        public static FriendsService Current
        {
            get { return friendsServiceInstance ?? (friendsServiceInstance = new FriendsService()); }
        }

        public List<User> Friends
        {
            get { return friends; }
            private set
            {
                // The comparison is by reference, so mutating the current list in place (as
                // AddRecentFriends does) raises no change notification.
                if (value == friends)
                {
                    return;
                }

                friends = value;
                RaisePropertyChanged(() => Friends);
            }
        }

        public List<AlphaKeyGroup<User>> GroupedFriends
        {
            get { return groupedFriends; }
            private set
            {
                if (value == groupedFriends)
                {
                    return;
                }

                groupedFriends = value;
                RaisePropertyChanged(() => GroupedFriends);
            }
        }

        public UsersByType OnlineFriends
        {
            get { return onlineFriends; }
            private set
            {
                if (value == onlineFriends)
                {
                    return;
                }

                onlineFriends = value;
                RaisePropertyChanged(() => OnlineFriends);
            }
        }

        public List<User> FriendsWithCurrentUser
        {
            get { return friendsWithCurrentUser; }
            private set
            {
                if (value == friendsWithCurrentUser)
                {
                    return;
                }

                friendsWithCurrentUser = value;
                // Adds CurrentUser to the incoming list itself when no entry has LoggedInUserId,
                // so the caller's list is changed. Load passes a separate copy, so Friends never
                // gains the current user. FriendsByStatus is notified too because it is derived
                // from this list.
                if (friendsWithCurrentUser.All(f => f.UserId != LoggedInUserId))
                {
                    friendsWithCurrentUser.Add(CurrentUser);
                }
                RaisePropertyChanged(() => FriendsWithCurrentUser);
                RaisePropertyChanged(() => FriendsByStatus);
            }
        }

        public List<User> RecentFriends
        {
            get { return recentFriends ?? (recentFriends = new List<User>()); }
            private set
            {
                if (value == recentFriends)
                {
                    return;
                }

                recentFriends = value;
                RaisePropertyChanged(() => RecentFriends);
            }
        }

        public string FriendsStatus
        {
            get { return friendsStatus; }
            private set
            {
                if (value == friendsStatus)
                {
                    return;
                }

                friendsStatus = value;
                RaisePropertyChanged(() => FriendsStatus);
            }
        }

        public string FriendsWithCurrentUserStatus
        {
            get { return friendsWithCurrentUserStatus; }
            private set
            {
                if (value == friendsWithCurrentUserStatus)
                {
                    return;
                }

                friendsWithCurrentUserStatus = value;
                RaisePropertyChanged(() => FriendsWithCurrentUserStatus);
            }
        }

        public string RecentFriendsStatus
        {
            get { return recentFriendsStatus; }
            private set
            {
                if (value == recentFriendsStatus)
                {
                    return;
                }

                recentFriendsStatus = value;
                RaisePropertyChanged(() => RecentFriendsStatus);
            }
        }

        /// <summary>
        /// Gets all the friends for the current user, including the current user, ordered by their online, idle and offline flags.
        /// </summary>
        public List<User> FriendsByStatus
        {
            get
            {
                // Descending order on a bool puts true first: online users, then idle ones, then
                // users whose IsOffline is false before those where it is true. Each read builds a
                // new list.
                return
                    FriendsWithCurrentUser.OrderByDescending(f => f.IsOnline)
                        .ThenByDescending(f => f.IsIdle)
                        .ThenBy(f => f.IsOffline)
                        .ToList();
            }            
        }

        public List<User> SearchResults { get; private set; }
        public bool IsSearching { get; private set; }

        public bool IsFullRefresh
        {
            get { return isFullRefresh; }
            set
            {
                // Notifies on every set, even when the value is unchanged, and also notifies
                // FriendsLoaded because that property is its negation.
                isFullRefresh = value;
                RaisePropertyChanged(() => IsFullRefresh);
                RaisePropertyChanged(() => FriendsLoaded);
            }
        }

        public bool FriendsLoaded { get { return !IsFullRefresh; } }

        public List<User> Search(string query)
        {
            // Returns matches without touching any state; a null or empty query gives an empty
            // list, but a whitespace-only query is still matched, unlike Filter.
            return !string.IsNullOrEmpty(query) ?
                Friends.Where(f => f.Name.Contains(query, CultureInfo.CurrentUICulture)).ToList() : 
                new List<User>();
        }

        public void Filter(string query)
        {
            // A blank or whitespace query stores null rather than an empty list, yet IsSearching
            // is still set to true.
            SearchResults = !string.IsNullOrWhiteSpace(query) ?
                Friends.Where(f => f.Name.Contains(query, CultureInfo.CurrentUICulture)).ToList() :
                null;

            IsSearching = true;

            RaisePropertyChanged(() => IsSearching);
            RaisePropertyChanged(() => SearchResults);
        }

        public void ResetFilter()
        {
            SearchResults = null;
            IsSearching = false;

            RaisePropertyChanged(() => IsSearching);
            RaisePropertyChanged(() => SearchResults);
        }

        public void AddRecentFriends(List<string> friendIds)
        {
            // Appends, in the given order, each id that is not already recent and is found in
            // Friends; unknown ids are ignored. Duplicate ids in the input are added once.
            foreach (var friendId in friendIds)
            {
                if (RecentFriends.All(f => f.UserId != friendId))
                {
                    var friend = Friends.FirstOrDefault(f => f.UserId == friendId);
                    if (friend != null)
                    {
                        RecentFriends.Add(friend);
                    }
                }
            }

            // Every entry, including ones already recent, is written with the same current UTC
            // time, and the whole list replaces the cached recent entries.
            var recentFriendsToWrite = RecentFriends.Select(r => new RecentFriendEntry {UserId = r.UserId, LastUsed = DateTime.UtcNow}).ToList();
            "RecentFriends".WriteCache(recentFriendsToWrite, Constants.CacheLifetimes.Friends, LoggedInUserId);
        }

        public void InvalidateCache(bool clearCurrentData)
        {
            // Clearing the schedule lets StartAutoRefresh create a new request on the next
            // successful load.
            ScheduledDataRequest = null;

            // Resetting the marker forces the next Load to fetch; only the friends cache is
            // deleted, while the favourite and recent caches remain.
            initialLoadCompletedForUser = string.Empty;
            string.Format("Friends_{0}", LoggedInUserId).DeleteCache(LoggedInUserId);
            if (!clearCurrentData)
            {
                return;
            }

            // The lists are emptied only when asked; otherwise views keep showing the old data
            // until the next load replaces it.
            lock (Padlock)
            {
                Friends = new List<User>();
                FriendsWithCurrentUser = new List<User>();
                OnlineFriends = new UsersByType();
                GroupedFriends = new List<AlphaKeyGroup<User>>();
                RecentFriends = new List<User>();
            }
        }

        public override void Load(bool isRefresh)
        {
            Load(isRefresh, null);
        }

        public override void UnwireEventHandlers()
        {
            
        }

        /// <summary> Starts an asynchronous call to load all the current user's friends, from the cache if possible. </summary>
        public void Load(Action callback)
        {
            Load(false, callback);
        }

        /// <summary> Starts an asynchronous call to load all the current user's friends, optionally bypassing the cache. </summary>
        public void Load(Action callback, bool isRefresh)
        {
            Load(isRefresh, callback);
        }

        /// <summary> Starts an asynchronous call to load all the current user's friends, from the cache if possible. </summary>
        public Task LoadAsync()
        {
            return Load(false, null);
        }

        /// <summary> Loads the friends and favourite friends, then updates the lists and starts the online friends refresh. </summary>
        private Task Load(bool isRefresh, Action callback)
        {
            // Work runs on a background task whose Task completes after the callback. Exceptions
            // are caught, so the callback runs on success, on failure and when the load is
            // skipped.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Example: the first Load for user "A" fetches and sets the marker to "A"; a
                    // later Load(false) for "A" does nothing but still calls the callback.
                    if ((initialLoadCompletedForUser != LoggedInUserId) || isRefresh)
                    {
                        var friendsTask = GetFriendDataFromCacheOrHttp(isRefresh);
                        var favouritesTask = GetFavouriteFriendDataFromCacheOrHttp();

                        // Blocks this background thread until both fetches finish; a failure in
                        // either surfaces here as an exception and goes to the catch below.
                        Task.WaitAll(friendsTask, favouritesTask);

                        lock (Padlock)
                        {
                            // Friends and FriendsWithCurrentUser get separate copies, so the
                            // current user appended by the second setter stays out of Friends.
                            Friends = friendsTask.Result.ToList();
                            FriendsWithCurrentUser = friendsTask.Result.ToList();
                            OnlineFriends = new UsersByType(friendsTask.Result, favouritesTask.Result);
                            GroupedFriends = new UsersByName().GroupedUsersByName(friendsTask.Result);
                        }

                        // Runs after Friends is set because recent entries are matched against the
                        // freshly loaded friends.
                        GetRecentFriendsFromCache(friendsTask.Result);

                        // Must follow the assignments, since the no-friends statuses are computed
                        // from the new lists. The marker is set only after success, so a failed
                        // load is retried by the next call.
                        SetLoadingFromWeb(false);
                        initialLoadCompletedForUser = LoggedInUserId;
                        StartAutoRefresh();
                    }
                }
                catch (Exception e)
                {
					// On failure the loading flag is cleared and all three statuses show the
					// failure message; the marker stays as it was, so the next Load tries again.
					IsFullRefresh = false;

                    Log.Write("Error occurred while loading batch of friends: " + e);

                    FriendsStatus = StringLibrary.MessageLoadFailed;
                    FriendsWithCurrentUserStatus = StringLibrary.MessageLoadFailed;
                    RecentFriendsStatus = StringLibrary.MessageLoadFailed;
                }

                if (callback != null)
                {
                    callback();
                }
            });
        }

        private void StartAutoRefresh()
        {
            // The request is created once and kept across later loads until InvalidateCache clears
            // it.
            if (ScheduledDataRequest != null)
            {
                return;
            }

            var request = FqlQueries.GetOnlineFriends();
            const ScheduledRequestFrequency frequency = ScheduledRequestFrequency.VeryUnusual;
            ScheduledDataRequest = new ScheduledQueryRequest<List<User>>(frequency, request);
        }

        protected override void OnScheduledResultsReady(object sender, ScheduledRequestCompleteEventArgs autoRefreshArgs)
        {
            // The base handling runs first. Errors are only logged, and a null or empty result
            // keeps the previous online grouping.
            base.OnScheduledResultsReady(sender, autoRefreshArgs);

            if (autoRefreshArgs.Error != null)
            {
                Log.Write("Error occurred while refreshing online friends: " + autoRefreshArgs.Error);
                return;
            }

            var onlineUsers = autoRefreshArgs.Data as List<User>;
            if (onlineUsers == null || (onlineUsers.Count == 0))
            {
                return;
            }

            // The returned task is not awaited, so this handler returns before the update is
            // applied.
            RefreshOnlineFriends(onlineUsers);
        }

        private Task RefreshOnlineFriends(IEnumerable<User> onlineUsers)
        {
            return Task.Factory.StartNew(() =>
            {
                // Don't try to update online friends until we're sure the initial load is complete
                if (IsFullRefresh || string.IsNullOrEmpty(initialLoadCompletedForUser))
                {
                    return;
                }

                // Holding the lock keeps this update from interleaving with Load swapping the
                // lists or InvalidateCache emptying them.
                lock (Padlock)
                {
                    try
                    {
                        // Favourites are taken from the current grouping, so a presence refresh
                        // sends no favourites query.
                        var favouriteFriends = OnlineFriends.GetFavourites();
                        var users = new List<User>();

                        foreach (var online in onlineUsers)
                        {
                            // SingleOrDefault throws if Friends holds two entries with the same
                            // id; the catch then logs it and OnlineFriends stays unchanged. Online
                            // users missing from Friends are skipped.
                            var user = Friends.SingleOrDefault(f => f.UserId == online.UserId); 
                            if (user == null)
                            {
                                continue;
                            }

                            // Updates the shared User objects in place, so the same objects in
                            // Friends, FriendsWithCurrentUser and GroupedFriends show the new
                            // presence.
                            user.OnlinePresence = online.OnlinePresence;
                            user.LastActive = online.LastActive;
                            users.Add(user);
                        }

                        // Only the matched online users are grouped here, whereas Load groups
                        // every friend.
                        OnlineFriends = new UsersByType(users, favouriteFriends);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Error occurred while refreshing online friends: " + ex);
                    }
                }
            });
        }

        private async Task<List<User>> GetFriendDataFromCacheOrHttp(bool refresh)
        {
            List<User> friends;
            // The cache is read even on a refresh; a cache hit is returned only when no refresh is
            // asked for.
            if (GetFriendDataFromCache(out friends) && !refresh)
            {
                return friends;
            }

            // A web fetch also deletes the cached favourites, so a later load reads them from the
            // web again.
            SetLoadingFromWeb(true);
            "FavouriteFriends".DeleteCache(LoggedInUserId);

            friends = new List<User>();
            int total = 0, i = 0;

            // Pages of 500 are requested at offset total until a page comes back short. Example:
            // 1,150 friends give pages of 500, 500 and 150, then the loop stops. With exactly
            // 1,000 friends, a third request returns 0 and ends the loop.
            do
            {
                string request = FqlQueries.GetFriends(500, total, LoggedInUserId);
                var users = await FacebookData.Current.Query<List<User>>(request);

                i = users.Count;
                friends.AddRange(users);
                total += users.Count;
            } while (i == 500);

            // Duplicates are removed using User equality before the list is cached under the
            // per-user friends key.
            friends = friends.Distinct().ToList();
            string.Format("Friends_{0}", LoggedInUserId).WriteCache(friends, Constants.CacheLifetimes.Friends, LoggedInUserId);

            return friends;
        }

        private async Task<List<Favourite>> GetFavouriteFriendDataFromCacheOrHttp()
        {
            DateTime lastUpdated;
            List<Favourite> favouriteFriends;
            // A cache hit is returned as it is, whatever its count. On the web path, result 0 of
            // the multiquery is the favourites and result 1 is the friend links.
            if (!"FavouriteFriends".TryReadCache(LoggedInUserId, out favouriteFriends, out lastUpdated))
            {
                SetLoadingFromWeb(true);

                var multiquery = await FacebookData.Current.Multiquery(FqlQueries.GetFavouriteFriends());

                favouriteFriends = multiquery[0] as List<Favourite>;
                var friends = multiquery[1] as List<Friend>;

                // Example: 3 favourites come back, so 5 friend links are taken and added with
                // Order "4" to "8", since each Order is Count + 1 read before that Add. A null
                // favourites result starts from an empty list.
                if (favouriteFriends == null || (favouriteFriends.Count < MinFavouriteFriends))
                {
                    if (favouriteFriends == null)
                    {
                        favouriteFriends = new List<Favourite>();
                    }

                    var favouriteFriendsCount = favouriteFriends.Count();
                    // Add the user's friends to the list until we have enough favourites. They should be in the DB's default order.
                    friends.Take(MinFavouriteFriends - favouriteFriendsCount).ForEach(rf =>
                    {
                        favouriteFriends.Add(new Favourite { Id = rf.UserId2, Order = (favouriteFriends.Count + 1).ToString() });
                        favouriteFriendsCount ++;
                    });
                }

                "FavouriteFriends".WriteCache(favouriteFriends, Constants.CacheLifetimes.Default, LoggedInUserId);
            }

            return favouriteFriends;
        }

        private bool GetFriendDataFromCache(out List<User> friends)
        {
            DateTime lastUpdated;
            // Returns true on a cache hit, with friends filled from the cache.
            return string.Format("Friends_{0}", LoggedInUserId).TryReadCache(LoggedInUserId, out friends, out lastUpdated);
        }

        private void GetRecentFriendsFromCache(List<User> friends)
        {
            DateTime lastUpdated;
            var recentCacheFriendEntries = new List<RecentFriendEntry>();
            if ("RecentFriends".TryReadCache(LoggedInUserId, out recentCacheFriendEntries, out lastUpdated))
            {
                // Keeps the order of the friends list, not the cache, and drops cached ids that
                // are no longer friends. On a cache miss, RecentFriends keeps its current value.
                RecentFriends = friends.Where(f => recentCacheFriendEntries.Any(f2 => f2.UserId == f.UserId)).ToList();
            }
        }

        private void SetLoadingFromWeb(bool isLoading)
        {
            // True shows the loading message on all three statuses. False sets each status to null
            // when its list has entries and to the no-friends message otherwise, so it must run
            // after the lists are assigned.
            IsFullRefresh = isLoading;

            if (isLoading)
            {
                FriendsStatus = StringLibrary.MessageLoading;
                FriendsWithCurrentUserStatus = StringLibrary.MessageLoading;
                RecentFriendsStatus = StringLibrary.MessageLoading;
            }
            else
            {
                FriendsStatus = Friends.Any() ? null : StringLibrary.MessageNoFriends;
                FriendsWithCurrentUserStatus = FriendsWithCurrentUser.Any() ? null : StringLibrary.MessageNoFriends;
                RecentFriendsStatus = RecentFriends.Any() ? null : StringLibrary.MessageNoFriends;
            }
        }
    }
}
