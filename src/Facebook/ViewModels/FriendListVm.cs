/*
 * Loads a friend list's details and members with a single two-part FQL multiquery, then starts its
 * feed. The feed is loaded only after the details succeed. Results are stored in properties and
 * announced with RaisePropertyChanged. Success or failure is reported through NotifyLoadComplete,
 * with DataLoadFailed set on failure.
 */
namespace Facebook.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Facebook.Helpers;
    using Facebook.Localization;
    using Facebook.Models;
    using Facebook.Services;

    /// <summary>
    /// One of the user's friend lists: its details, its members and the posts its members wrote.
    /// </summary>
    public class FriendListVm : LoadableViewModel
    {
        private FeedVm feedVm;

        public string FriendListId { get; set; }

        public FriendList FriendListInfo { get; private set; }

        public List<User> Members { get; private set; }

        public FeedVm FeedVm
        {
            get
            {
                // Created on first access and keeps the FriendListId it had at that moment.
                return feedVm ?? (feedVm = new FeedVm
                {
                    UserId = FriendListId,
                    FeedType = FeedType.UserGroupsNewsFeed,
                    ViewPortCacheKey = Common.Constants.CacheKeys.FriendsListFeedViewState
                });
            }
        }

        public ObservableCollection<Post> Feed
        {
            get { return FeedVm.Feed; }
        }

        public override void Load(bool isRefresh)
        {
            // Skips the call while a load is running or when no list id is set, so a second call
            // never starts a parallel query.
            if (IsLoading || string.IsNullOrEmpty(FriendListId))
            {
                return;
            }

            this.Status = StringLibrary.MessageLoading;
            IsLoading = true;
            FacebookData.Current.Multiquery(
                FqlQueries.GetFriendListDetails(FriendListId),
                (results, error) =>
                {
                    this.IsLoading = false;
                    this.Status = string.Empty;
                    // Both result entries are read below, so fewer than two results counts as a
                    // failure, the same as an error.
                    if (error == null && results != null && results.Count > 1)
                    {
                        // The as-casts give null for an unexpected type. FriendListInfo then stays
                        // null and Members becomes an empty list, not null.
                        var lists = results[0] as List<FriendList>;
                        this.FriendListInfo = lists != null ? lists.FirstOrDefault() : null;
                        this.Members = (results[1] as List<User>) ?? new List<User>();
                        RaisePropertyChanged(() => FriendListInfo);
                        RaisePropertyChanged(() => Members);
                        // The feed load starts only here, so a failed details query never loads
                        // the feed.
                        this.FeedVm.Load(isRefresh);
                        this.NotifyLoadComplete(true);
                    }
                    else
                    {
                        if (error != null)
                        {
                            Log.Write(error.ToString());
                        }

                        // On failure, FriendListInfo and Members keep their earlier values, and
                        // only the flag and the completion notice change.
                        this.DataLoadFailed = true;
                        this.NotifyLoadComplete(false);
                    }
                });
        }

        /// <summary>
        /// The view model subscribes to no events, so there is nothing to remove.
        /// </summary>
        public override void UnwireEventHandlers()
        {
        }
    }
}
