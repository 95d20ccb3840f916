/*
 * Holds one group's profile and its feed for the group page. LoadAsync first reads the profile
 * from the in-memory cache, then from the per-user isolated-storage cache. It queries the service
 * when a refresh is asked for or the cached copy has expired, and a successful query rewrites both
 * caches and then loads the feed. Feed items, paging state and view-state storage all come from a
 * lazily created FeedVm whose property changes are re-raised here under this class's names.
 * DeletePost sends a delete request and, on success, removes the post from the feed on the UI
 * dispatcher before calling back. GroupId must be set before FeedVm, DetailsVm or LoadAsync is
 * first used.
 */
namespace Facebook.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Api;
    using Common;
    using Common.Instrumentation;
    using Extensions;
    using Facebook.Helpers;
    using Localization;
    using Models;
    using Services;

    public class GroupVm : LoadableViewModel, IViewStateStorage
    {
        private FeedVm feedVm;
        private GroupDetailsVm detailsVm;
        private string cacheKey;
        private bool isFullRefresh;
        private Group groupInfo;

        public Group GroupInfo
        {
            get
            {
                // Never returns null: with nothing loaded yet, bindings get an empty Group
                // instead.
                return groupInfo ?? new Group();
            }

            set
            {
                groupInfo = value;
                // Setting the group also updates CoverPicture, which raises its own change notice
                // only when the cover is judged different.
                UpdateCoverPictureIfDifferent(value);
            }
        }

        public FeedVm FeedVm
        {
            get
            {
                // Created on first access, so UserId is copied from GroupId as it is at that
                // moment; changing GroupId later does not move an existing feed to another group.
                if (feedVm == null)
                {
                    feedVm = new FeedVm
                    {
                        UserId = GroupId,
                        FeedType = FeedType.GroupFeed,
                        ViewPortCacheKey = "GroupFeedViewState_{0}_{1}"
                    };

                    // Subscribed once, when the feed is created, so its notices reach this class's
                    // Feed, IsPaginating and NewStoriesCount bindings.
                    feedVm.PropertyChanged += FeedVm_PropertyChanged;
                }

                return feedVm;
            }
        }

        private void FeedVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these three names are relayed; other FeedVm changes are not re-raised from this
            // class.
            switch (e.PropertyName)
            {
                case "Feed":
                    RaisePropertyChanged(() => Feed);
                    break;
                case "IsPaginating":
                    RaisePropertyChanged(() => IsPaginating);
                    break;
                case "NewStoriesCount":
                    RaisePropertyChanged(() => NewStoriesCount);
                    break;
            }
        }

        public GroupDetailsVm DetailsVm
        {
            // Same lazy rule as FeedVm: GroupId is copied on first access only.
            get { return detailsVm ?? (detailsVm = new GroupDetailsVm { GroupId = GroupId }); }
        }

        public bool IsFullRefresh
        {
            get
            {
                return isFullRefresh;
            }

            set
            {
                isFullRefresh = value;
                RaisePropertyChanged(() => IsFullRefresh);
            }
        }

        public Cover CoverPicture { get; set; }

        public string GroupId { get; set; }

        public ObservableCollection<Post> Feed { get { return FeedVm.Feed; } }

        public int NewStoriesCount { get { return FeedVm.NewStoriesCount; } }

        public bool IsPaginating
        {
            get
            {
                return FeedVm.IsPaginating;
            }
        }

        public bool DataWasRestored
        {
            get
            {
                if (FeedVm == null)
                {
                    return false;
                }

                return FeedVm.DataWasRestored;
            }

            set
            {
                if (FeedVm != null)
                {
                    FeedVm.DataWasRestored = value;
                }
            }
        }

        /// <summary>
        /// These view-state members pass straight through to FeedVm, so the saved view state is the
        /// group feed's.
        /// </summary>
        public T LoadState<T>() where T : IBinarySerializable, new()
        {
            if (FeedVm != null)
            {
                return FeedVm.LoadState<T>();
            }

            return default(T);
        }

        public string GetItemID(object dataItem)
        {
            string dataID = null;

            if (FeedVm != null)
            {
                dataID = FeedVm.GetItemID(dataItem);
            }

            return dataID;
        }

        public object LoadDataItem(string dataID)
        {
            object dataItem = null;

            if (FeedVm != null)
            {
                dataItem = FeedVm.LoadDataItem(dataID);
            }

            return dataItem;
        }

        public void SaveState(IBinarySerializable viewData)
        {
            if (FeedVm != null)
            {
                FeedVm.SaveState(viewData);
            }
        }

        public override void Load(bool isRefresh)
        {
            // Starts the load without awaiting it, so Load returns before the cache reads or the
            // query finish.
            LoadAsync(isRefresh);
        }

        public async Task LoadAsync(bool isRefresh)
        {
            // A second call while a service query is outstanding is ignored; IsLoading is set only
            // on the query path, so cache-only loads do not block later calls.
            if (IsLoading)
            {
                return;
            }

            // Example: GroupId "42" gives "Group_42", the key shared by the memory cache and the
            // isolated-storage cache.
            cacheKey = string.Format("Group_{0}", GroupId);

            // First check the in memory cache for the group profile data.
            Group group;
            bool isCacheExpired;
            DateTime cacheExpiration;
            // A memory hit shows the cached group at once and reports completion; TryGet also
            // reports whether that entry has expired.
            if (Cache.Current.TryGet(cacheKey, out group, out isCacheExpired))
            {
                GroupInfo = group;
                RaisePropertyChanged(() => GroupInfo);
                NotifyLoadComplete(true);
            }
            else if (IsoStorageFileExtensions.TryReadCache(cacheKey, LoggedInUserId, out group, out cacheExpiration))
            {
                GroupInfo = group;
                RaisePropertyChanged(() => GroupInfo);
                // The disk copy carries its own expiry time, and it is promoted into the memory
                // cache so the next load can skip the file read.
                isCacheExpired = cacheExpiration < DateTime.Now;

                Cache.Current.Set(cacheKey, group);
                NotifyLoadComplete(true);
            }

            // A refresh or an expired entry forces a service query; otherwise the cached group
            // stands and only the feed is loaded.
            IsFullRefresh = isRefresh || isCacheExpired;

            if (IsFullRefresh)
            {
                this.Status = StringLibrary.MessageLoading;
                IsLoading = true;

                var fql = FqlQueries.GetGroup(GroupId);
                FacebookData.Current.Query<List<Group>>(
                    fql,
                    (results, error) =>
                    {
                        // Loading state is cleared first so it resets on every outcome; a reply
                        // with no error and no rows only clears this state and notifies nothing.
                        this.IsLoading = false;
                        this.Status = string.Empty;
                        if (error == null && results != null && results.Any())
                        {
                            try
                            {
                                this.GroupInfo = results[0];

                                if (this.GroupInfo != null)
                                {
                                    RaisePropertyChanged(() => GroupInfo);
                                    Cache.Current.Set(this.cacheKey, this.GroupInfo);
                                    // Written to disk with the HomePage cache lifetime, keyed by
                                    // both cacheKey and the logged-in user's id.
                                    IsoStorageFileExtensions.WriteCache(this.cacheKey, this.GroupInfo, Constants.CacheLifetimes.HomePage, this.LoggedInUserId);
                                    // The feed is loaded only on this success path, after the
                                    // group has been stored in both caches.
                                    this.FeedVm.Load(isRefresh, this);
                                    this.NotifyLoadComplete(true);
                                }
                                else
                                {
                                    Log.Write(string.Format("The group {0} failed to be located.", GroupId));
                                    this.NotifyLoadComplete(false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex.ToString());
                                this.DataLoadFailed = true;
                                // Failure marks DataLoadFailed and clears IsFullRefresh before
                                // reporting an unsuccessful load.
                                this.IsFullRefresh = false;
                                this.NotifyLoadComplete(false);
                            }
                        }
                        else if (error != null)
                        {
                            Log.Write(error.ToString());
                            this.DataLoadFailed = true;
                            this.IsFullRefresh = false;
                            this.NotifyLoadComplete(false);
                        }
                    });
            }
            else
            {
                // Without a query the feed load is awaited here, and the group page launch timing
                // is stopped only on this path.
                await FeedVm.AwaitLoad(isRefresh);
                this.PerformanceTimer.StopTimingScenario(TimerScenario.GroupsPageLaunch);
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        public void DeletePost(string postId, Action<bool, bool> onComplete)
        {
            // Invalid input returns without calling onComplete, so the caller gets no callback at
            // all.
            if (string.IsNullOrEmpty(postId) || onComplete == null)
            {
                return;
            }

            FacebookData.Current.Delete<BooleanResponse>(
                postId,
                (result, error, errorHandled) =>
                    OnDeleteComplete(result != null && result.Result, postId, error, errorHandled, onComplete));
        }

        public void OnDeleteComplete(bool result, string postId, Exception error, bool errorHandled, Action<bool, bool> uiCallback)
        {
            // Every outcome is reported to uiCallback on the dispatcher as (succeeded,
            // errorHandled), with errorHandled passed through unchanged from the delete call.
            if (error == null && result != false)
            {
                try
                {
                    // Only the first post with a matching id is removed.
                    var deletedPost = Feed.FirstOrDefault(item => item.PostId == postId);
                    if (deletedPost != null)
                    {
                        // Removal is queued on the UI dispatcher because Feed is an
                        // ObservableCollection shown by the view; the callback runs after the
                        // removal in the same queued action.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            Feed.Remove(deletedPost);
                            if (uiCallback != null)
                            {
                                uiCallback(true, errorHandled);
                            }
                        });
                    }
                    else if (uiCallback != null)
                    {
                        // A post that is absent from the feed still counts as a successful delete.
                        Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(true, errorHandled));
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());

                    if (uiCallback != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(false, errorHandled));
                    }
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }

                if (uiCallback != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(false, errorHandled));
                }
            }
        }

        private void UpdateCoverPictureIfDifferent(Group group)
        {
            // A null group is ignored; a first cover is always assigned, even a null one, and
            // later ones only when Cover.Equals reports a difference.
            if (group != null && (CoverPicture == null || !CoverPicture.Equals(group.CoverPicture)))
            {
                CoverPicture = group.CoverPicture;
                RaisePropertyChanged(() => CoverPicture);
            }
        }
    }
}
