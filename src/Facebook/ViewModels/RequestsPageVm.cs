/*
 * Loads the logged-in user's pending friend requests and accepts or ignores them. Load tries the
 * in-memory cache, then the isolated-storage cache, and only then queries the web; LoadFromWeb
 * writes fresh results back to both caches. Accepting or ignoring sends one "friends.confirm"
 * post; on success it clears every cache holding friend, request, home page, profile or app
 * notification data, and removes that user from the shown list. Callers are notified through the
 * dispatcher with a success flag and the handled-error flag from the post.
 */
using Facebook.Api;
using Facebook.Common;
using Facebook.Common.Instrumentation;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Facebook.ViewModels
{
    public class RequestsPageVm : LoadableViewModel
    {
        private List<User> requests;
        /// <summary>
        /// Set in Load to "Requests_" plus the logged-in user id, for example "Requests_42".
        /// LoadFromWeb reuses it for its disk and memory writes, so it is only valid after Load has
        /// run.
        /// </summary>
        private string cacheKey;
        /// <summary>
        /// True only while a web load is running. LoadFromWeb sets it before querying and clears it
        /// when the callback arrives.
        /// </summary>
        private bool isFullRefresh;
        
        public RequestsPageVm()
        {
        }

        public bool IsFullRefresh
        {
            get
            {
                return this.isFullRefresh;
            }
            set
            {
                this.isFullRefresh = value;
                base.RaisePropertyChanged(() => this.IsFullRefresh);
            }
        }

        public bool NeedsRefresh { get; set; }

        public List<User> Requests
        {
            get
            {
                return this.requests;
            }
            set
            {
                if (value != this.requests)
                {
                    this.requests = value;

                    // Status is cleared for a non-empty list and also for null, which LoadFromWeb
                    // assigns while loading. The no-requests message appears only for a loaded
                    // empty list.
                    if ((this.requests != null && this.requests.Count > 0) || this.requests == null)
                    {
                        this.Status = String.Empty;
                    }
                    else
                    {
                        this.Status = StringLibrary.MessageNoRequests;
                    }

                    base.RaisePropertyChanged(() => this.Requests);
                }
            }
        }

        /// <summary>
        /// Accept and ignore differ only in the confirm flag that PostRequest sends.
        /// </summary>
        public void AcceptRequest(string userId, Action<bool, bool> onComplete)
        {
            this.PostRequest(userId, true, onComplete);
        }

        public void IgnoreRequest(string userId, Action<bool, bool> onComplete)
        {
            this.PostRequest(userId, false, onComplete);
        }

        /// <summary>
        /// Same as the two-argument overload with no completion callback.
        /// </summary>
        public override void Load(bool isRefresh)
        {
            this.Load(isRefresh, null);
        }

        public override void UnwireEventHandlers()
        {
        }

        public void Load(bool isRefresh, Action loadFromWebCompleted)
        {
            // Cleared even when the call returns early because a load is already running.
            this.NeedsRefresh = false;

            if (this.IsLoading)
            {
                return;
            }

            this.cacheKey = string.Format("Requests_{0}", this.LoggedInUserId);

            // A refresh skips both caches and goes straight to the web.
            if (isRefresh)
            {
                this.LoadFromWeb(loadFromWebCompleted);
                return;
            }

            List<User> cachedRequests;

            // try cache
            if (Cache.Current.TryGet(this.cacheKey, out cachedRequests))
            {
                // A cache hit replaces the list only when nothing is shown yet, so an already
                // loaded list is kept. The performance timer is stopped on either path.
                if (this.Requests == null)
                {
                    this.Requests = cachedRequests;
                }

                // performance timers
                PerformanceTimer.StopTimingScenario(TimerScenario.RequestPage);

                return;
            }

            DateTime cacheLastWriteTime;

            // try isostore
            if (IsoStorageFileExtensions.TryReadCache(this.cacheKey, this.LoggedInUserId, out cachedRequests, out cacheLastWriteTime))
            {
                // The disk entry is copied into memory with its original write time, so a later
                // Load finds it in memory. This happens only when the list was still empty.
                if (this.Requests == null)
                {
                    // cache in memory
                    Cache.Current.Set(this.cacheKey, cachedRequests, cacheLastWriteTime);

                    this.Requests = cachedRequests;
                }

                // performance timers
                PerformanceTimer.StopTimingScenario(TimerScenario.RequestPage);

                return;
            }

            // Reached only when both caches miss.
            this.LoadFromWeb(loadFromWebCompleted);
        }

        private void LoadFromWeb(Action loadFromWebCompleted)
        {
            // Setting Requests to null clears Status through the setter, so no stale empty-list
            // message shows while loading.
            this.IsLoading = true;
            this.IsFullRefresh = true;
            this.Requests = null;

            FacebookData.Current.Query(FqlQueries.GetFriendRequests(), delegate(List<User> results, Exception error)
            {
                this.IsLoading = false;
                this.IsFullRefresh = false;

                // Results are written to disk first, then to memory, then shown. An exception in
                // any of these steps marks the load as failed and skips the completion callback.
                if (error == null)
                {
                    try
                    {
                        // cache to disk
                        IsoStorageFileExtensions.WriteCache(this.cacheKey, results, Constants.CacheLifetimes.Requests, this.LoggedInUserId);

                        // cache in memory
                        Cache.Current.Set(this.cacheKey, results);

                        this.Requests = results;

                        // The callback runs only after a successful query and cache write.
                        if (loadFromWebCompleted != null)
                        {
                            loadFromWebCompleted();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.ToString());

                        this.DataLoadFailed = true;
                    }
                }
                else
                {
                    Log.Write(error.ToString());

                    this.DataLoadFailed = true;
                }
            });
        }

        /// <summary>
        /// The request goes to "friends.confirm" with confirm set to "1" to accept or "0" to
        /// ignore. The lambda captures userId so the response handler knows which row to remove.
        /// </summary>
        private void PostRequest(string userId, bool accept, Action<bool, bool> onComplete)
        {
            FacebookData.Current.Post<BooleanResponse>(
                "friends.confirm", 
                new Dictionary<string, string> 
                { 
                    { "uid", userId },
                    { "confirm", accept ? "1" : "0" }
                }, 
                (response, exception, handledError) => this.PostRequestResponse(response, exception, handledError, userId, onComplete));
        }

        private void PostRequestResponse(BooleanResponse response, Exception error, bool handledError, string userId, Action<bool, bool> onComplete)
        {
            // send request allows us to add and remove users from our request list
            if (error == null && response.Result)
            {
                // Every cache whose content may include the confirmed or ignored user is dropped,
                // in memory and on disk, so the next load of those pages fetches fresh data.
                try
                {
                    // force a reload of friends since we just added a new one
                    FriendsService.Current.InvalidateCache(false);

                    // remove just confirmed/ignored user from cache and disk
                    Cache.Current.Invalidate(string.Format("Requests_{0}", this.LoggedInUserId));

                    // remove home page from cache since it will include sender of friend request
                    Cache.Current.Invalidate("HomePage");

                    // invalidate cached user profile of confirmed/ignored user
                    Cache.Current.Invalidate(string.Format("Profile_{0}", userId));

                    // remove all from disk
                    IsoStorageFileExtensions.DeleteCache(string.Format("Requests_{0}", this.LoggedInUserId), this.LoggedInUserId);
                    IsoStorageFileExtensions.DeleteCache("HomePage", this.LoggedInUserId);
                    IsoStorageFileExtensions.DeleteCache(string.Format("Profile_{0}", userId), this.LoggedInUserId);
                    IsoStorageFileExtensions.DeleteCache(string.Format("AppNotifications_{0}", this.LoggedInUserId), this.LoggedInUserId);

                    Cache.Current.Invalidate(string.Format("AppNotifications_{0}", this.LoggedInUserId));

                    // remove contact from list
                    var local = this.Requests;

                    // Going through null first raises two change notifications: the bound view
                    // sees the list cleared, then the filtered copy.
                    this.Requests = null;

                    this.Requests = local == null ? null : local.Where(r => r.UserId != userId).ToList();

                    // Completion runs on the UI thread with true and the handled-error flag from
                    // the post.
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());

                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                    }
                }
            }
            else
            {
                // Reached when the post failed or returned a false result. Both cases report false
                // to the caller.
                if (error != null)
                {
                    Log.Write(error.ToString());
                }

                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
        }
    }
}
