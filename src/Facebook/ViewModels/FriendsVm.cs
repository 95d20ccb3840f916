/*
 * Loads a user's friend list for binding, reading a per-user cache first and going to the Graph
 * API when the cache is missing or expired. Load builds the cache key, fills Friends from any
 * cached copy and then calls LoadFromWeb on refresh. LoadFromWeb asks for the friends edge and, if
 * that yields nothing usable, the mutualfriends edge. Both paths end in UpdateCache, which
 * replaces Friends, raises change notifications for Friends and GroupedFriends, and writes web
 * results back to the cache under the key Load set.
 */
using Facebook.Models;
using Facebook.Services;
using System.Collections.Generic;
using Facebook.Common;
using Facebook.Extensions;
using System;
using Facebook.Helpers;
using Facebook.Utils;

namespace Facebook.ViewModels
{
    public class FriendsVm : LoadableViewModel
    {
        /// <summary>
        /// Set by Load before any cache read or web request; UpdateCache writes under it, so it
        /// must not be used before Load has run.
        /// </summary>
        private string cacheKey;

        public FriendsVm()
        {
            Friends = new GraphApiFriends();
        }

        public string UserId { get; set; }

        public int FriendCount
        {
            get
            {
                if (Friends != null)
                {
                    return Friends.Friends.Count;
                }

                return 0;
            }
        }

        public GraphApiFriends Friends { get; set; }


        public List<AlphaKeyGroup<User>> GroupedFriends
        {
            get
            {
                if (Friends == null || Friends.Friends == null)
                {
                    return null;
                }

                // A new grouping is built on every get, so the change notification raised in
                // UpdateCache is what makes bindings pick up new data.
                return new UsersByName().GroupedUsersByName(Friends.Friends);
            }
        }

        public override void Load(bool isRefresh)
        {
            // A web request already in flight makes further calls no-ops, including forced
            // refreshes.
            if (IsLoading)
            {
                return;
            }

            cacheKey = string.Format("UserFriends_{0}", this.UserId);

            // Attempt to load the list of friends from the cache
            GraphApiFriends cachedData;
            DateTime expiryTime;
            if (IsoStorageFileExtensions.TryReadCache<GraphApiFriends>(cacheKey, this.LoggedInUserId, out cachedData, out expiryTime))
            {
                // Passing false shows the cached data without writing the same data back to the
                // cache.
                this.UpdateCache(cachedData, false);

                // If the cache is expired, flag this as a refresh
                if (expiryTime < DateTime.Now)
                {
                    isRefresh = true;
                }
            }
            else
            {
                // No cached data so force a refresh
                isRefresh = true;
            }

            // Load from the web if this is a refresh and we're ok to go
            if (isRefresh)
            {
                this.LoadFromWeb();
            }
        }

        public override void UnwireEventHandlers() {}

        private void LoadFromWeb()
        {
            this.IsLoading = true;

            // Load the friends and mutual friends
            string relativePath = string.Format("{0}/friends?fields=id,name,picture", this.UserId);
            FacebookData.Current.Get<GraphApiFriends>(relativePath, (friends, friendsError) =>
            {
                // When this request fails, IsLoading stays true and is cleared only once the
                // mutualfriends fallback below answers.
                if (friendsError == null && friends != null && friends.Friends != null)
                {
                    this.IsLoading = false;
                    this.UpdateCache(friends);
                    return;
                }

                // try to get mutial friends
                relativePath = string.Format("{0}/mutualfriends?fields=id,name,picture", this.UserId);
                FacebookData.Current.Get<GraphApiFriends>(relativePath, (mutualFriends, mutualFriendsError) =>
                {
                    this.IsLoading = false;

                    // If the fallback also fails, Friends keeps whatever the cache supplied; a
                    // null result without an error is dropped without logging.
                    if (mutualFriendsError == null && mutualFriends != null && mutualFriends.Friends != null)
                    {
                        this.UpdateCache(mutualFriends);
                    }
                    else if (mutualFriendsError != null)
                    {
                        Log.Write(mutualFriendsError.Message);
                    }
                });
            });
        }

        /// <summary>
        /// Updates both the cache and any related properties
        /// </summary>
        private void UpdateCache(GraphApiFriends friends, bool updateCache = true)
        {
            this.Friends = friends;
            this.RaisePropertyChanged(() => this.Friends);
            this.RaisePropertyChanged(() => this.GroupedFriends);

            if (updateCache)
            {
                IsoStorageFileExtensions.WriteCache(this.cacheKey, this.Friends, Constants.CacheLifetimes.Friends, this.LoggedInUserId);
            }
        }
    }
}
