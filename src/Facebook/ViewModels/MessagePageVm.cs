using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Facebook.Api;
using Facebook.Common;
using static Facebook.Common.Constants;
using Facebook.Common.Instrumentation;
using Facebook.Data.Helpers;
using Facebook.Extensions;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Models.Messaging;
using Facebook.Notification;
using Facebook.Helpers;
using Facebook.Services;

namespace Facebook.ViewModels
{
    public class MessagePageVm : LoadableViewModel, IRefreshOnNotification
    {
        #region Events

        public event EventHandler OnNewThreadsAdded;
        public event EventHandler OnOldThreadsAdded;

        #endregion

        #region Fields

        private ObservableCollection<UnifiedThread> threads;
        private bool refresh;
        private bool isFullRefresh;
        private UnifiedThread lastUpdateBoundary;
        private UpdateDirection lastUpdateDirection;

        #endregion

        #region Properties

        public MessagingFolder Folder { get; set; }

        public bool Refresh
        {
            get { return refresh; }
            set 
            { 
                refresh = value;
                RaisePropertyChanged(() => Refresh);
            }
        }

        public bool IsFullRefresh
        {
            get { return isFullRefresh; }
            set
            {
                isFullRefresh = value;
                RaisePropertyChanged(() => IsFullRefresh);
            }
        }

        public bool NeedsRefresh { get; set; }

        /// <summary>
        /// List of conversations
        /// </summary>
        public ObservableCollection<UnifiedThread> Threads
        {
            get { return threads; }
            set
            {
                if (value != threads)
                {
                    threads = value;
                    if (threads != null)
                    {
                        Status = threads.Any() ? string.Empty : StringLibrary.MessageNoMessages;
                    }
                    RaisePropertyChanged(() => Threads);
                }
            }
        }

        /// <summary>
        /// On window refresh operation when do you fully update the thread vs. grab newer vs. grab older updates
        /// </summary>
        public UpdateDirection LastUpdateDirection
        {
            get { return lastUpdateDirection; }
            set
            {
                if (value != lastUpdateDirection)
                {
                    lastUpdateDirection = value;
                    RaisePropertyChanged(() => LastUpdateDirection);
                }
            }
        }

        public UnifiedThread LastUpdateBoundary
        {
            get { return lastUpdateBoundary; }
            set
            {
                if (value != lastUpdateBoundary)
                {
                    lastUpdateBoundary = value;
                    RaisePropertyChanged(() => LastUpdateBoundary);
                }
            }
        }

        #endregion

        #region Methods

        public static string GetCacheKey(MessagingFolder folder, string userId)
        {
            return string.Format("UnifiedThreadList_{0}_{1}", folder, userId);
        }

        /// <summary>
        /// This method search through the thread list cache for the specifed thread the user just read
        /// </summary>
        public static void RemoveThreadFromCache(string threadId, string userId)
        {
            // Removing thread from both the inbox and general folder caches
            // Not sure which cache the user is reading the thread from
            if (!RemoveThreadFromSpecificFolderCache(threadId, MessagingFolder.Inbox, userId))
            {
                RemoveThreadFromSpecificFolderCache(threadId, MessagingFolder.Other, userId);
            }

            Cache.Current.Invalidate(string.Format("UnifiedThread_{0}", threadId));
        }

        public static void ClearAllCache(string userId)
        {
            // Clearing the thread page and message list caches for all folders
            ClearFolderCache(userId, MessagingFolder.Inbox);
            ClearFolderCache(userId, MessagingFolder.Group);
            ClearFolderCache(userId, MessagingFolder.Other);
        }

        public static void UpdateThreadInCache(UnifiedThread thread, string userId)
        {
            // Updating thread in both the inbox and general folder caches
            // Not sure which cache the user is reading the thread from
            if (!UpdateThreadInSpecificFolderCache(thread, MessagingFolder.Inbox, userId))
            {
                UpdateThreadInSpecificFolderCache(thread, MessagingFolder.Other, userId);
            }

            // Updating the thread's cache
            Cache.Current.Set(string.Format("UnifiedThread_{0}", thread.ThreadId), thread);
        }

        public void Load(bool isRefresh, Action loadFromWebCompleted)
        {
            // Resetting flag
            NeedsRefresh = false;

            if (IsLoading)
            {
                return;
            }

            // Whether we need to refresh any information from the web
            bool forceWebLoad = false;

            object cacheValue = null;
            bool cachedInMemory = false;
            bool cachedOnDisk = false;

            string cacheKey = GetCacheKey(Folder, LoggedInUserId);

            if (!isRefresh)
            {
                // First tier - memory
                cachedInMemory = Cache.Current.TryGet(cacheKey, out cacheValue);
                if (!cachedInMemory)
                {
                    // Second tier - file system
                    List<UnifiedThread> cachedThreadList;
                    DateTime lastModified;
                    cachedOnDisk = IsoStorageFileExtensions.TryReadCache(cacheKey, LoggedInUserId, out cachedThreadList, out lastModified, out forceWebLoad);

                    // Updating view model with cached data
                    if (cachedOnDisk)
                    {
                        MergeDataIntoThread(cachedThreadList);
                    }
                }
                else
                {
                    // Updating view model with cached data
                    MergeDataIntoThread((List<UnifiedThread>)cacheValue);
                }
            }

            // Only load from the web if:
            // 1. caller is calling for a website refresh
            // 2. there was no data in the cache
            // 3. forceWebLoad = true, which indicates cache needs refresh
            if (isRefresh || (!cachedInMemory && !cachedOnDisk) || forceWebLoad)
            {
                IsLoading = true;
                Refresh = true;
                IsFullRefresh = true;
                LastUpdateBoundary = null;
                LastUpdateDirection = UpdateDirection.All;
                Status = string.Empty;

                FacebookData.Current.Multiquery(
                    FqlQueries.GetUnifiedThreadNowList(Folder),
                    (results, error) =>
                    {
                        if (error == null)
                        {
                            try
                            {
                                // Parsing list of threads
                                List<UnifiedThread> threads = (List<UnifiedThread>)results[0];

                                MessageHelper.BuildThreadModelFromFqlResults(threads, (List<User>)results[1], (List<User>)results[2]);

                                // Saving new list of threads on disk and in memory
                                IsoStorageFileExtensions.WriteCache(cacheKey, threads, CacheLifetimes.ThreadList, LoggedInUserId);
                                Cache.Current.Set(cacheKey, threads);

                                Threads = threads.CopyToObservableCollection();

                                ResetLoadingAndRefreshProperties();

                                if (loadFromWebCompleted != null)
                                {
                                    loadFromWebCompleted();
                                }
                            }
                            catch (Exception e)
                            {
                                ResetLoadingAndRefreshProperties();
                                Log.Write(e.ToString());
                                DataLoadFailed = true;
                            }
                        }
                        else
                        {
                            ResetLoadingAndRefreshProperties();
                            Log.Write(error.ToString());
                            DataLoadFailed = true;
                        }
                    });
            }
            else if (Threads.Any())
            {
                // Checking to see if there are newly updated threads
                GetNewer(loadFromWebCompleted);
            }
        }

        public override void Load(bool isRefresh)
        {
            Load(isRefresh, null);
        }

        public override void UnwireEventHandlers()
        {
        }

        public void GetNewer(Action loadFromWebComplete)
        {
            if (IsLoading)
            {
                return;
            }

            if (Threads == null || Threads.Count == 0)
            {
                Load(false, loadFromWebComplete);
                return;
            }

            IsLoading = true;
            LastUpdateBoundary = Threads.First();
            LastUpdateDirection = UpdateDirection.Newer;

            FacebookData.Current.Multiquery(
                FqlQueries.GetUnifiedThreadNewerThanList(Folder, LastUpdateBoundary.Timestamp),
                (results, error) =>
                {
                    IsLoading = false;

                    if (error == null)
                    {
                        try
                        {
                            List<UnifiedThread> newerThreads = (List<UnifiedThread>)results[0];

                            // Checking to see if there are any newly added conversation
                            if (newerThreads.Count > 0)
                            {
                                // We want to add the new threads to the beginning of our existing collection, but since
                                // we are adding the new threads one at a time, we add them in reverse order so their order
                                // remains the same when they are added to the collection. ie. adding 1,2,3 in order will cause collection to
                                // be [3,2,1] while adding 3,2,1 will cause the collection to be [1,2,3]
                                newerThreads.Reverse();
                                
                                MessageHelper.BuildThreadModelFromFqlResults(newerThreads, (List<User>)results[1], (List<User>)results[2]);

                                // Adding to collection needs to be done in the UI thread
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    // Inserting new threads into the collection (which also causes the collection for typing fields to reset themselves and begin automated updates
                                    foreach (UnifiedThread newlyDownloadedThread in newerThreads)
                                    {
                                        UnifiedThread thread = Threads.FirstOrDefault(t => t.ThreadId == newlyDownloadedThread.ThreadId);
                                        if (thread != null)
                                        {
                                            Threads.Remove(thread);
                                        }

                                        Threads.Insert(0, newlyDownloadedThread);
                                    }

                                    // Raising the event so the view model can listenting for newly added threads and updated the typing fields
                                    if (OnNewThreadsAdded != null)
                                    {
                                        OnNewThreadsAdded(this, null);
                                    }

                                    IsoStorageFileExtensions.WriteCache(GetCacheKey(Folder, LoggedInUserId), Threads.ToList(), Facebook.Common.Constants.CacheLifetimes.ThreadList, LoggedInUserId);
                                    Cache.Current.Set(GetCacheKey(Folder, LoggedInUserId), Threads.ToList());
                                });

                                if (loadFromWebComplete != null)
                                {
                                    loadFromWebComplete();
                                }
                            }
                            else
                            {
                                // Stopping timer for how long it takes to view threads since there are no newer posts
                                PerformanceTimer.StopTimingScenario(TimerScenario.MessagingLoadThreadsFromWeb);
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
                });
        }

        public void GetOlder()
        {
            if (IsLoading)
            {
                return;
            }

            if (Threads == null || Threads.Count == 0)
            {
                Load(false);
                return;
            }

            IsLoading = true;
            LastUpdateBoundary = Threads.Last();
            LastUpdateDirection = UpdateDirection.Older;

            FacebookData.Current.Multiquery(
                FqlQueries.GetUnifiedThreadOlderThanList(Folder, LastUpdateBoundary.Timestamp),
                (results, error) =>
                {
                    IsLoading = false;

                    if (error == null)
                    {
                        try
                        {
                            List<UnifiedThread> newerThreads = (List<UnifiedThread>)results[0];
                            if (newerThreads.Count > 0)
                            {
                                MessageHelper.BuildThreadModelFromFqlResults(newerThreads, (List<User>)results[1], (List<User>)results[2]);

                                // Adding to collection needs to be done in the UI thread
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        // Inserting new threads into the collection (which also causes the collection for typing fields to reset themselves and begin automated updates
                                        Threads.AddRange((List<UnifiedThread>)results[0]);

                                        // Raising the event so the view model can listenting for newly added threads and updated the typing fields
                                        if (OnOldThreadsAdded != null)
                                        {
                                            OnOldThreadsAdded(this, null);
                                        }

                                        IsoStorageFileExtensions.WriteCache<UnifiedThread>(GetCacheKey(Folder, LoggedInUserId), Threads.ToList(), Facebook.Common.Constants.CacheLifetimes.ThreadList, LoggedInUserId);
                                        Cache.Current.Set(GetCacheKey(Folder, LoggedInUserId), Threads.ToList());
                                    });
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
                });
        }

        #endregion

        #region Interactions

        public bool IsRelevantNotification(string targetId)
        {
            if (string.IsNullOrEmpty(targetId))
            {
                return false;
            }

            return targetId.StartsWith("msg");
        }

        public void ToggleReadStatus(string threadId, Action<bool, bool> onComplete)
        {
            UnifiedThread thread = Threads.FirstOrDefault(t => t.ThreadId == threadId);
            if (thread != null)
            {
                var optionalParameters = new Dictionary<string, string>();
                optionalParameters.Add("tids", FacebookData.Current.Serialize(new List<string>() { threadId }));
                optionalParameters.Add("mark", "read");

                if (thread.ContainsUnread)
                {
                    FacebookData.Current.Post<IntegerResponse>(
                        "messaging.mark",
                        optionalParameters,
                        (r, e, h) =>
                        {
                            if (e == null)
                            {
                                // Updating UI
                                ExecuteOnUIThread(() =>
                                {
                                    thread.ContainsUnread = false;
                                    UpdateThreadInCache(thread, LoggedInUserId);
                                });
                            }

                            HandleApiWriteResponse(r != null && r.Result == 1, e, h, thread, onComplete);
                        });
                }
                else
                {
                    optionalParameters.Add("state", "false");
                    FacebookData.Current.Post<IntegerResponse>(
                        "messaging.mark",
                        optionalParameters,
                        (r, e, h) =>
                        {
                            if (e == null)
                            {
                                // Updating UI
                                ExecuteOnUIThread(() =>
                                {
                                    thread.ContainsUnread = true;
                                    UpdateThreadInCache(thread, LoggedInUserId);
                                });
                            }

                            HandleApiWriteResponse(r != null && r.Result == 1, e, h, thread, onComplete);
                        });
                }
            }
        }

        public void Unsubscribe(string threadId, Action<bool, bool> onComplete)
        {
            FacebookData.Current.Post<IntegerResponse>(
                "messaging.unsubscribe",
                new Dictionary<string, string>() 
                { 
                    { "tids", FacebookData.Current.Serialize(new List<string>() { threadId }) }
                },
                (r, e, h) =>
                {
                    UnifiedThread thread = Threads.FirstOrDefault(t => t.ThreadId == threadId);
                    HandleApiWriteResponse(r != null && r.Result == 1, e, h, thread, onComplete);
                });
        }

        public void Archive(string threadId, Action<bool, bool> onComplete)
        {
            FacebookData.Current.Post<IntegerResponse>(
                "messaging.mark",
                new Dictionary<string, string>()
                {
                    { "mark", "archived" },
                    { "tids", FacebookData.Current.Serialize(new List<string>() { threadId }) }
                },
                (r, e, h) =>
                {
                    if (e == null)
                    {
                        RemoveThreadFromSpecificFolderCache(threadId, Folder, LoggedInUserId);
                        Deployment.Current.Dispatcher.BeginInvoke(() => RemoveThreadFromCollection(threadId));
                    }

                    HandleApiWriteResponse(r != null && r.Result == 1, e, h, null, onComplete);
                });
        }

        private void MergeDataIntoThread(IEnumerable<UnifiedThread> data)
        {
            if (data == null)
            {
                return;
            }

            if (Threads == null)
            {
                Threads = data.ToObservableCollection();
            }
            else
            {
                // Removing any threads no longer present
                var removedThreads = FindRemovedThreads(data);
                foreach (UnifiedThread removedThread in removedThreads)
                {
                    Threads.Remove(removedThread);
                }

                //
                // Adding / updating all threads from data which have been changed since last update
                // N.B.: This operation is O(n^2) over the size of the thread list - be very careful what goes in here
                //       and make sure you're profiling changes closely.  You don't want to hang up the UI whilst doing
                //       this for long, long lists.
                //       This could probably be optimized in future with smaller updates or fewer O(n^2) loops.
                //
                foreach (UnifiedThread thread in data)
                {
                    UnifiedThread currentThread = Threads.FirstOrDefault(t => t.ThreadId == thread.ThreadId);
                    // Just update this item in place
                    if (currentThread != null)
                    {
                        Threads[Threads.IndexOf(currentThread)] = thread;
                    }
                    else 
                    {
                        // Find the correct place to insert in (assume the incoming list is well, chronologically sorted, too)
                        var currentItem = Threads.FirstOrDefault(t => t.LastUpdate < thread.LastUpdate);

                        int pos = currentItem == null ? Threads.Count : Threads.IndexOf(currentItem);
                        Threads.Insert(pos, thread);
                    }
                }
            }
        }

        private IEnumerable<UnifiedThread> FindRemovedThreads(IEnumerable<UnifiedThread> data)
        {
            var removedMessageThreads = new List<UnifiedThread>();

            foreach (UnifiedThread thread in Threads)
            {
                UnifiedThread newlyDownloadedThread = data.FirstOrDefault(t => t.ThreadId == thread.ThreadId);
                if (newlyDownloadedThread == null)
                {
                    removedMessageThreads.Add(thread);
                }
            }

            return removedMessageThreads;
        }

        private static bool RemoveThreadFromSpecificFolderCache(string threadId, MessagingFolder folder, string userId)
        {
            bool wasRemoved = false;

            string cacheKey = GetCacheKey(folder, userId);
            List<UnifiedThread> cachedThreadList;

            if (Cache.Current.TryGet<List<UnifiedThread>>(cacheKey, out cachedThreadList))
            {
                // Removing thread from list
                UnifiedThread thread = cachedThreadList.ToArray().FirstOrDefault(t => t.ThreadId == threadId);
                if (thread != null)
                {
                    cachedThreadList.Remove(thread);

                    // Resaving updated list in memory
                    Cache.Current.Set(cacheKey, cachedThreadList);

                    wasRemoved = true;
                }
            }

            // Updating isolated storage cache
            DateTime lastModified;
            if (IsoStorageFileExtensions.TryReadCache(GetCacheKey(folder, userId), userId, out cachedThreadList, out lastModified))
            {
                // Removing thread and updating cache if it existed
                UnifiedThread diskThread = cachedThreadList.ToArray().FirstOrDefault(t => t.ThreadId == threadId);
                if (diskThread != null)
                {
                    cachedThreadList.Remove(diskThread);

                    // Saving updated list to cache
                    IsoStorageFileExtensions.WriteCache(GetCacheKey(folder, userId), cachedThreadList, CacheLifetimes.ThreadList, userId);
                }
            }

            return wasRemoved;
        }

        private static void ClearFolderCache(string userId, MessagingFolder folder)
        {
            string cacheKey = GetCacheKey(folder, userId);
            Cache.Current.Invalidate(cacheKey);
            IsoStorageFileExtensions.DeleteCache(cacheKey, userId);
        }

        private static bool UpdateThreadInSpecificFolderCache(UnifiedThread thread, MessagingFolder folder, string userId)
        {
            bool wasUpdateSuccessful = false;

            string cacheKey = GetCacheKey(folder, userId);
            List<UnifiedThread> cachedThreadList;

            if (Cache.Current.TryGet<List<UnifiedThread>>(cacheKey, out cachedThreadList))
            {
                // Updating thread in list
                UnifiedThread cachedThread = cachedThreadList.ToArray().FirstOrDefault(t => t.ThreadId == thread.ThreadId);
                if (cachedThread != null)
                {
                    cachedThreadList[cachedThreadList.IndexOf(cachedThread)] = thread;
                    Cache.Current.Set(GetCacheKey(folder, userId), cachedThreadList);

                    wasUpdateSuccessful = true;
                }
            }

            // Updating isolated storage cache
            cachedThreadList = null;
            DateTime lastModified;
            bool forceWebLoad;
            if (IsoStorageFileExtensions.TryReadCache(GetCacheKey(folder, userId), userId, out cachedThreadList, out lastModified, out forceWebLoad))
            {
                // Updating thread and updating cache if it existed
                UnifiedThread cachedThread = cachedThreadList.ToArray().FirstOrDefault(t => t.ThreadId == thread.ThreadId);
                if (cachedThread != null)
                {
                    cachedThreadList[cachedThreadList.IndexOf(cachedThread)] = thread;
                    IsoStorageFileExtensions.WriteCache(GetCacheKey(folder, userId), cachedThreadList, CacheLifetimes.ThreadList, userId);

                    wasUpdateSuccessful = true;
                }
            }

            return wasUpdateSuccessful;
        }

        private void ResetLoadingAndRefreshProperties()
        {
            IsLoading = false;
            Refresh = false;
            IsFullRefresh = false;
        }

        private void RemoveThreadFromCollection(string threadId)
        {
            Threads.Remove(t => t.ThreadId == threadId);
        }

        private void HandleApiWriteResponse(bool response, Exception error, bool handledError, UnifiedThread newlyUpdatedThread, Action<bool, bool> onComplete)
        {
            if (error == null)
            {
                try
                {
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => { onComplete(response, handledError); });
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => { onComplete(false, handledError); });
                    }
                }
            }
            else
            {
                Log.Write(error.ToString());
                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => { onComplete(false, handledError); });
                }
            }
        }

        #endregion
    }
}
