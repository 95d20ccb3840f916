/*
 * Shows the signed-in user's profile, groups, pages, friend lists, search results and
 * unseen-activity counts, and keeps them in step with an in-memory cache, isolated storage and web
 * queries. Load reads the user info from the memory cache, then from storage, and queries the web
 * when nothing is cached, the data has expired or a refresh is forced. It then schedules
 * LoadJewelsData to fetch the four counts. The Mark methods post a "seen" flag and, when the post
 * succeeds, reload the counts with caching bypassed. Search keeps lastSearch so that responses to
 * older queries are dropped, and HideSearch and ReloadSearch stash and restore one set of results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Api;
using Facebook.Common;
using Facebook.Common.Helpers;
using Facebook.Common.Instrumentation;
using Facebook.Data;
using Facebook.Data.Api.Responses;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Models.Messaging;
using Facebook.Services;
using Facebook.Utils;

namespace Facebook.ViewModels
{
    using Notification = Facebook.Models.Notification;
    public class UserVm : LoadableViewModel
    {
        /// <summary>
        /// Queries shorter than this are ignored by SearchInternal. The limit is a string because
        /// every search argument is sent as a string value.
        /// </summary>
        const int MinSearchChars = 2;
        const string SearchKey = "query";
        const string SearchLimitKey = "limit";
        const string SearchPageSize = "50";
        const string SearchPath = "ubersearch.get";
        /// <summary>
        /// Holds "UserInfo_" plus LoggedInUserId, set on each Load call.
        /// </summary>
        string cacheKey;

        /// <summary>
        /// The query saved by HideSearch so that ReloadSearch can put it back.
        /// </summary>
        string hiddenLastSearch;

        List<SearchResult> hiddenSearchResults;

        /// <summary>
        /// The text of the most recent search sent. SearchInternal uses it to skip repeats, and the
        /// response callback uses it to drop results that belong to older queries.
        /// </summary>
        string lastSearch;

        bool searching;

        int unseenMessagesCount;

        int unseenFriendRequestCount;

        int unseenNotificationsCount;

        int unreadMessagesCount;

        /// <summary>
        /// Grows by one for each cached load, so every later tile refresh waits one second longer
        /// than the one before.
        /// </summary>
        int tileRefreshCount;

        public UserVm()
        {
            // Stores this instance in the inherited UserVm member.
            UserVm = this;
        }

        public List<FriendList> FriendLists { get; set; }

        public List<Group> Groups { get; set; }

        public bool HasSearchInfo
        {
            get
            {
                // True while a request is pending, or once a completed search has both its query
                // and its results, even when the result list is empty.
                return Searching || (lastSearch != null && SearchResults != null);
            }
        }

        public List<Page> Pages { get; set; }

        public List<SearchResult> SearchResults { get; private set; }

        public string SearchStatus
        {
            get
            {
                // An empty list yields the no-results label, while a null list (no search yet, or
                // a hidden or reset search) yields an empty string.
                if (Searching)
                {
                    return StringLibrary.LabelSearching;
                }
                else if (SearchResults != null && SearchResults.Count == 0)
                {
                    return StringLibrary.LabelNoSearchResults;
                }

                return string.Empty;
            }
        }

        public bool Searching
        {
            get
            {
                return searching;
            }

            private set
            {
                // SearchStatus is derived from Searching, so it is raised here too and bound
                // labels stay current.
                searching = value;
                RaisePropertyChanged(() => Searching);
                RaisePropertyChanged(() => SearchStatus);
            }
        }

        public int UnreadMessagesCount
        {
            get
            {
                return unreadMessagesCount;
            }

            set
            {
                // All four count setters raise PropertyChanged only when the value really changes,
                // so repeated jewel updates with the same numbers cause no UI work.
                if (unreadMessagesCount != value)
                {
                    unreadMessagesCount = value;
                    RaisePropertyChanged(() => UnreadMessagesCount);
                }
            }
        }

        public int UnseenMessagesCount
        {
            get
            {
                return unseenMessagesCount;
            }

            set
            {
                if (unseenMessagesCount != value)
                {
                    unseenMessagesCount = value;
                    RaisePropertyChanged(() => UnseenMessagesCount);
                }
            }
        }

        public int UnseenFriendRequestCount
        {
            get
            {
                return unseenFriendRequestCount;
            }

            set
            {
                if (unseenFriendRequestCount != value)
                {
                    unseenFriendRequestCount = value;
                    RaisePropertyChanged(() => UnseenFriendRequestCount);
                }
            }
        }

        public int UnseenNotificationsCount
        {
            get
            {
                return unseenNotificationsCount;
            }

            set
            {
                if (unseenNotificationsCount != value)
                {
                    unseenNotificationsCount = value;
                    RaisePropertyChanged(() => UnseenNotificationsCount);
                }
            }
        }

        public void HideSearch()
        {
            // Stashes the current results and query instead of dropping them. Only Searching and
            // SearchStatus are raised here, not SearchResults or HasSearchInfo.
            hiddenSearchResults = SearchResults;
            hiddenLastSearch = lastSearch;
            SearchResults = null;
            Searching = false;
            lastSearch = null;
        }

        public string LastSearch()
        {
            return lastSearch;
        }

        /// <summary>
        /// A wrapper method to allow awaiting the load function
        /// </summary>
        /// <param name="userId">Optional parameter if you want to load another known user's data</param>
        /// <returns>true once the load from web has finished</returns>
        public Task<bool> AwaitLoad(string userId = null)
        {
            // LoadFromWeb completes the source at the end of its response callback, after either
            // the success or the error branch, so the returned task finishes in both cases.
            var tcs = new TaskCompletionSource<bool>();
            LoadFromWeb(null, tcs, userId);
            return tcs.Task;
        }

        public void Load(bool isRefresh, Action loadFromWebComplete)
        {
            // Ignores the call while a web load is still running, so two loads never overlap.
            if (IsLoading)
            {
                return;
            }

            cacheKey = String.Format("UserInfo_{0}", LoggedInUserId);
            CachedUserInfo cachedUserInfo = null;
            var expired = false;
            DateTime expiration;
            // The memory cache is tried first. Only on a miss is isolated storage read, and only
            // that path computes expiry. An expired stored copy is still shown but is kept out of
            // the memory cache, and it triggers a web reload below.
            if (!Cache.Current.TryGet(cacheKey, out cachedUserInfo)
                && IsoStorageFileExtensions.TryReadCache(cacheKey, LoggedInUserId, out cachedUserInfo, out expiration))
            {
                expired = DateTime.Now > expiration;
                if (!expired)
                {
                    Cache.Current.Set(cacheKey, cachedUserInfo, expiration);
                }
            }

            if (cachedUserInfo != null && cachedUserInfo.User != null)
            {
                AssignCurrentUser(cachedUserInfo.User);
                Groups = cachedUserInfo.Groups;
                Pages = cachedUserInfo.Pages;
                FriendLists = cachedUserInfo.FriendLists;

                NotifyChanges();

                // Refreshes the tile after a delay of 1000 times tileRefreshCount milliseconds, so
                // the first cached load waits 1 s and the third waits 3 s. The conditions are
                // checked again inside the action because the user or settings may change during
                // the delay.
                if (this.CurrentUser != null &&
                    this.CurrentUser.Status != null &&
                    AppAndUserSettings.AppSettings != null)
                {
                    this.tileRefreshCount++;
                    ThreadActionHelper.Instance.StartAction(() =>
                    {
                        if (this.CurrentUser != null
                            && this.CurrentUser.Status != null
                            && AppAndUserSettings.AppSettings != null)
                        {
                            TileService.RefreshTileData(this.CurrentUser.Status.Message, AppAndUserSettings.AppSettings.CurrentUserId);
                        }
                    }, 1000 * this.tileRefreshCount);
                 }
            }

            // Refresh web if forced refresh, no cache or expired
            if (cachedUserInfo == null || isRefresh || expired)
            {
                LoadFromWeb(loadFromWebComplete);

            }
            // The counts load 5 s later on every call, whether the user info came from the cache
            // or the web.
            ThreadActionHelper.Instance.StartAction(() =>{this.LoadJewelsData(isRefresh);}, 5000);
        }

        public override void Load(bool isRefresh)
        {
            // Runs the load on a pool thread with no completion callback, so callers of the
            // override are not blocked by the cache reads.
            Task.Factory.StartNew(() => Load(isRefresh, null));
        }

        public override void UnwireEventHandlers()
        {
        }

        public void LoadJewelsData(bool refresh)
        {
            Log.Write("Loading Jewels data");
            var jewelDataCacheKey = String.Format("AppNotifications_{0}", LoggedInUserId);
            JewelsData jewelsData = null;
            var expired = false;
            DateTime expirationDate;

            // With refresh set, both caches are skipped and the web query always runs. Otherwise
            // the memory cache is tried, then storage. A stored copy is put back into memory with
            // its expiration, and it counts as expired when that time has passed.
            if (!refresh
                && !Cache.Current.TryGet(jewelDataCacheKey, out jewelsData, out expired)
                && IsoStorageFileExtensions.TryReadCache(jewelDataCacheKey, LoggedInUserId, out jewelsData, out expirationDate))
            {
                Cache.Current.Set(jewelDataCacheKey, jewelsData, expirationDate);
                expired = expirationDate < DateTime.Now;
            }

            if (expired || jewelsData == null || refresh)
            {
                // The query results come back positionally: 0 holds unseen notifications, 1 holds
                // unseen threads, 2 holds friend requests, and 3 holds a single row with the
                // unread message count.
                FacebookData.Current.Multiquery(
                    FqlQueries.GetNotificationsAreaData(),
                    (results, error) =>
                    {
                        if (error == null)
                        {
                            try
                            {
                                // Parse the different results
                                jewelsData = new JewelsData();
                                // A missing list or an empty unread row throws here, and the catch
                                // below turns that into DataLoadFailed instead of a crash.
                                jewelsData.UnseenNotificationsCount = (results[0] as List<Notification>).Count;
                                jewelsData.UnseenMessagesCount = (results[1] as List<UnifiedThread>).Count;
                                jewelsData.UnseenFriendRequestCount = (results[2] as List<Request>).Count;
                                jewelsData.UnreadMessagesCount = (results[3] as List<UnreadCountResponse>).First().UnreadCount;

                                // Writes to storage with the notifications lifetime, and to memory
                                // without one.
                                IsoStorageFileExtensions.WriteCache(jewelDataCacheKey, jewelsData, Facebook.Common.Constants.CacheLifetimes.Notifications, LoggedInUserId);

                                Cache.Current.Set(jewelDataCacheKey, jewelsData);

                                UpdateJewelsData(jewelsData);
                            }
                            catch (Exception e)
                            {
                                Log.Write(e.ToString());
                                DataLoadFailed = true;
                            }
                        }
                        else
                        {
                            Log.Write(error.ToString());
                            DataLoadFailed = true;
                        }
                    });
            }
            else
            {
                // A valid cached copy is applied without any network request.
                UpdateJewelsData(jewelsData);
            }
        }

		public void SetUnreadMessageCount(int messageCount)
		{
			// The property is set at once, so the UI updates even when no cached copy exists to
			// patch.
			UnreadMessagesCount = messageCount;
			String jewelDataCacheKey = String.Format("AppNotifications_{0}", LoggedInUserId);
			JewelsData jewelsData = null;
			bool expired = false;
			DateTime expirationDate;

			if (!Cache.Current.TryGet(jewelDataCacheKey, out jewelsData, out expired) && IsoStorageFileExtensions.TryReadCache(jewelDataCacheKey, LoggedInUserId, out jewelsData, out expirationDate))
			{
				Cache.Current.Set(jewelDataCacheKey, jewelsData, expirationDate);
				expired = expirationDate < DateTime.Now;
			}

			// Patches a valid cached copy so that a later non-refresh LoadJewelsData does not
			// restore the old unread count. When nothing is cached or the copy has expired, only
			// the property changes.
			if (!expired && jewelsData != null)
			{
				jewelsData.UnreadMessagesCount = messageCount;
				IsoStorageFileExtensions.WriteCache(jewelDataCacheKey, jewelsData, Facebook.Common.Constants.CacheLifetimes.Notifications, LoggedInUserId);
				Cache.Current.Set(jewelDataCacheKey, jewelsData);
			}
		}

		/// <summary>
		/// Returns false when there is no current user or the query throws. Otherwise it returns
		/// true, even when no row came back and the status was left unchanged.
		/// </summary>
		public async Task<bool> RefreshStatus()
		{
			try
			{
				if (this.CurrentUser == null)
				{
					return false;
				}

				List<StatusMessageData> users = await FacebookData.Current.Query<List<StatusMessageData>>("select status from user where uid = me() LIMIT 1");

				if (users != null)
				{
					StatusMessageData smd = users.FirstOrDefault();

					if (smd != null)
					{
						this.CurrentUser.Status = smd.Status;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write("Problem with RefreshStatus " + ex.ToString());
				return false;
			}

			return true;
		}

		/// <summary>
		/// Each of the three Mark methods clears toasts, posts a seen flag for its area, and stops
		/// the load timer for its page. The counts reload only when the server confirms the post.
		/// </summary>
		public void MarkFriendRequestsAsSeen()
		{
			ToastHelper.ClearToastNotifications();
			PostJewelsData("/friendrequests?seen=1");
			PerformanceTimer.StopTimingScenario(TimerScenario.FriendRequestsLoad);
        }

        /// <summary>
        /// Marks messages as seen
        /// </summary>
        public void MarkMessagesAsSeen()
        {
            ToastHelper.ClearToastNotifications();
            PostJewelsData("/inbox?seen=1");
            PerformanceTimer.StopTimingScenario(TimerScenario.MessagesLoad);
        }

        /// <summary>
        /// Marks the notifications as seen
        /// </summary>
        public void MarkNotificationsAsRead()
        {
            ToastHelper.ClearToastNotifications();
            PostJewelsData("/notifications?seen=1");
            // Only the in-memory notifications entry is dropped here. The stored copy in isolated
            // storage is kept.
            Cache.Current.Invalidate(String.Format("Notifications_{0}", LoggedInUserId));
            PerformanceTimer.StopTimingScenario(TimerScenario.NotificationsLoad);
        }

        public bool ReloadSearch()
        {
            // Puts back what HideSearch stashed and then clears the stash, so a second call
            // restores null. The return value tells whether there was anything to restore.
            SearchResults = hiddenSearchResults;
            lastSearch = hiddenLastSearch;
            var hasHiddenResults = hiddenSearchResults != null;
            hiddenSearchResults = null;
            hiddenLastSearch = null;
            NotifySearchChanges();
            return hasHiddenResults;
        }

        public void ResetSearch()
        {
            // Unlike HideSearch, nothing is kept for a later ReloadSearch.
            SearchResults = null;
            Searching = false;
            lastSearch = null;
            NotifySearchChanges();
        }

        public void Search(string searchText)
        {
            SearchInternal(searchText);
        }

        /// <summary>
        /// Removes the entry from both the memory cache and isolated storage, so the next load of
        /// that page has to go to the web.
        /// </summary>
        void InvalidateCache(string cacheKey)
        {
            Cache.Current.Invalidate(cacheKey);
            IsoStorageFileExtensions.DeleteCache(cacheKey, LoggedInUserId);
        }

        void InvalidateFriendRequestCache()
        {
            var cacheKey = String.Format("Requests_{0}", LoggedInUserId);
            InvalidateCache(cacheKey);
        }

        void InvalidateNotificationCache()
        {
            var cacheKey = String.Format("Notifications_{0}", LoggedInUserId);
            InvalidateCache(cacheKey);
        }

        void InvalidateUnseenMessagesCache()
        {
            var cacheKey = MessagePageVm.GetCacheKey(MessagingFolder.All, LoggedInUserId);
            InvalidateCache(cacheKey);
        }

        bool IsLastSearch(Dictionary<string, string> args)
        {
            // Matches the response's own query argument against the newest query. For example, if
            // "ab" is sent and then "abc", the late "ab" response fails this check and is ignored.
            return args.ContainsKey(SearchKey) && lastSearch == args[SearchKey];
        }

        void LoadFromWeb(Action loadFromWebComplete, TaskCompletionSource<bool> tcs = null, string overrideUserID = null)
        {
            // Cleared at the start of the response callback, or in the catch below when the
            // request itself throws.
            IsLoading = true;

            var errorFlag = true;
            // Loads another user's data when an id is given. Caching further down only happens for
            // the logged-in user.
            var currentUserId = overrideUserID ?? LoggedInUserId;
            try
            {
                FacebookData.Current.Multiquery(
                    FqlQueries.GetHomePageData(currentUserId),
                    (results, error) =>
                    {
						IsLoading = false;
                        if (error == null)
                        {
                            try
                            {
                                // The results come back positionally: users, pages, groups and
                                // friend lists. users[0] throws on an empty list, and the catch
                                // reports that as DataLoadFailed.
                                List<User> users = results[0] as List<User>;
                                List<Models.Page> pages = results[1] as List<Models.Page>;
                                List<Group> groups = results[2] as List<Group>;
                                List<FriendList> friendLists = results[3] as List<FriendList>;
                                AssignCurrentUser(users[0]);
                                // A status is always supplied, so the tile code and RefreshStatus
                                // can assign to or read CurrentUser.Status without a null check.
                                CurrentUser.Status = (CurrentUser.Status == null) ?
                                    new StatusMessage() : CurrentUser.Status;
                                CurrentUser.Type = "user";

                                // Pages and friend lists are sorted by name. Groups keep the order
                                // they arrived in.
                                Pages = pages.OrderBy(p => p.Name).ToList();
                                Groups = groups;
                                FriendLists = friendLists.OrderBy(f => f.Name).ToList();
                                // The caller's callback runs before the properties are raised and
                                // before the new data is cached.
                                if (loadFromWebComplete != null)
                                {
                                    loadFromWebComplete();
                                }
                                NotifyChanges();

                                var cachedUserInfo = new CachedUserInfo
                                {
                                    User = CurrentUser,
                                    Pages = Pages,
                                    FriendLists = FriendLists,
                                    Groups = Groups
                                };
                                // Loading an override user still runs AssignCurrentUser but skips
                                // this write, so the logged-in user's cached info is not
                                // overwritten.
                                if (currentUserId == LoggedInUserId)
                                {
                                    var userCacheKey = String.Format("UserInfo_{0}", LoggedInUserId);
                                    Cache.Current.Set(userCacheKey, cachedUserInfo, DateTime.Now.Add(Constants.CacheLifetimes.UserProfile));

                                    IsoStorageFileExtensions.WriteCache(userCacheKey, cachedUserInfo, Constants.CacheLifetimes.UserProfile, LoggedInUserId);
                                }

                                if ((this.CurrentUser != null)
                                    && (this.CurrentUser.Status != null)
                                    && (AppAndUserSettings.AppSettings != null))
                                {
                                    // The primary tile updates 5 s later, with conditions checked
                                    // again at run time. It uses the cover picture source, or an
                                    // empty string when there is no cover.
                                    ThreadActionHelper.Instance.StartAction(() =>
                                    {
                                        if ((this.CurrentUser != null)
                                            && (this.CurrentUser.Status != null)
                                            && (AppAndUserSettings.AppSettings != null))
                                        {
                                            Log.Write("Updating the primary tile");
                                            TileService.UpdatePrimaryTile(
                                                        this.CurrentUser.Status.Message,
                                                        this.CurrentUser.CoverPicture != null ? this.CurrentUser.CoverPicture.Source : string.Empty,
                                                        AppAndUserSettings.AppSettings.CurrentUserId);
                                        }
                                    }, 5000);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Write(e.ToString());
                                DataLoadFailed = true;
                            }
                        }
                        else
                        {
                            Log.Write(error.ToString());
                            DataLoadFailed = true;
                        }
                        if (tcs != null)
                        {
                            tcs.SetResult(errorFlag);
                        }
                    });
            }
            catch (Exception e)
            {
                Log.Write("Problem loading from web " + e.ToString());
                IsLoading = false;
            }
        }

        void AssignCurrentUser(User user)
        {
            // Copies the user's name and picture into user settings, shares the same object with
            // FriendsService, and applies the user's locale to data requests.
            this.CurrentUser = user;
            AppAndUserSettings.UserSettings.FirstName = user.FirstName;
            AppAndUserSettings.UserSettings.LastName = user.LastName;
            AppAndUserSettings.UserSettings.PictureLarge = user.BestPicture;
            FriendsService.Current.CurrentUser = user;
            FacebookData.Current.SetLocale(user.Locale);
        }

        void NotifyChanges()
        {
            RaisePropertyChanged(() => Pages);
            RaisePropertyChanged(() => Groups);
            RaisePropertyChanged(() => FriendLists);
        }

        void NotifySearchChanges()
        {
            RaisePropertyChanged(() => SearchResults);
            RaisePropertyChanged(() => HasSearchInfo);
        }

        void PostJewelsData(string relativePath)
        {
            // The request path is the logged-in user's id followed by the given relative path.
            // Only a non-null true result with no exception reloads the counts, and always with
            // refresh set.
            FacebookData.Current.Post<BooleanResponse>(LoggedInUserId + relativePath, (result, exception, handled) =>
            {
                if ((exception == null) && (result != null) && result.Result)
                {
                    LoadJewelsData(true);
                }
            });
        }

        void SearchInternal(string searchText)
        {
            // Skips blank text, text shorter than MinSearchChars, and text whose trimmed form
            // equals lastSearch. For example, sending "ab" twice produces only one request.
            if (!String.IsNullOrWhiteSpace(searchText) &&
                searchText.Length >= MinSearchChars &&
                searchText.Trim() != lastSearch)
            {
                IsLoading = true;
                Searching = true;
                var args = new Dictionary<string, string>();
                args.Add(SearchKey, searchText);
                args.Add(SearchLimitKey, SearchPageSize);

                // The untrimmed text is sent and remembered, so IsLastSearch compares the same
                // string that went out in args.
                lastSearch = searchText;

                FacebookData.Current.GetWithArgs<List<SearchResult>>(
                    SearchPath,
                    args,
                    (results, input, error) =>
                    {
                        // A stale response leaves Searching and IsLoading untouched, because the
                        // newer request still owns them.
                        if (IsLastSearch(input))
                        {
                            Searching = false;
                            IsLoading = false;
                            if (error == null)
                            {
                                try
                                {
                                    SearchResults = results;
                                    NotifySearchChanges();

                                    PerformanceTimer.StopTimingScenario(TimerScenario.SearchView);
                                }
                                catch (Exception e)
                                {
                                    Log.Write(e.ToString());
                                    DataLoadFailed = true;
                                }
                            }
                            else
                            {
                                Log.Write(error.ToString());
                                DataLoadFailed = true;
                            }
                        }
                    });
            }
        }

        void SetFriendRequestCount(JewelsData jewelsData)
        {
            // The counts list cache is cleared only when the count changes to a nonzero value. For
            // example, going from 3 to 5 clears it, while going from 5 to 0 keeps the cached list.
            if (UnseenFriendRequestCount != jewelsData.UnseenFriendRequestCount)
            {
                if (jewelsData.UnseenFriendRequestCount != 0)
                {
                    InvalidateFriendRequestCache();
                }

                UnseenFriendRequestCount = jewelsData.UnseenFriendRequestCount;
            }
        }

        void SetUnseenMessagesCount(JewelsData jewelsData)
        {
            if (UnseenMessagesCount != jewelsData.UnseenMessagesCount)
            {
                if (jewelsData.UnseenMessagesCount != 0)
                {
                    InvalidateUnseenMessagesCache();
                }

                UnseenMessagesCount = jewelsData.UnseenMessagesCount;
            }
        }

        void SetUnseenNotificationsCount(JewelsData jewelsData)
        {
            if (UnseenNotificationsCount != jewelsData.UnseenNotificationsCount)
            {
                if (jewelsData.UnseenNotificationsCount != 0)
                {
                    InvalidateNotificationCache();
                }

                UnseenNotificationsCount = jewelsData.UnseenNotificationsCount;
            }
        }

        void UpdateJewelsData(JewelsData jewelsData)
        {
            // A null argument leaves all four counts unchanged. The unread count is assigned
            // directly, because its setter already skips equal values.
            if (jewelsData != null)
            {
                SetUnseenMessagesCount(jewelsData);
                SetUnseenNotificationsCount(jewelsData);
                SetFriendRequestCount(jewelsData);
                this.UnreadMessagesCount = jewelsData.UnreadMessagesCount;
            }
        }
    }
}
