/*
 * Shows the users a given user subscribes to and the users who subscribe to them. Load reads each
 * list from its isolated-storage cache and falls back to one web multiquery when either entry is
 * missing or reports a write time earlier than now. The web callback assigns both lists on the UI
 * thread and writes them back to disk. Both list setters write the same Status, so the list
 * assigned last decides the message.
 */
using Facebook.Api;
using Facebook.Common;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;

namespace Facebook.ViewModels
{
    public class SubscriptionsVm : LoadableViewModel
    {
        private string cacheKey;

        /// <summary>
        /// Cache key for the subscribers list ("Subscribers_" plus the user id); cacheKey holds the
        /// subscriptions key.
        /// </summary>
        private string cacheKey1;

        private List<User> subscribers;

        private List<User> subscriptions;
        
        public SubscriptionsVm()
        {
            // Both lists start empty, so each setter sets Status to the no-pages message at
            // construction.
            this.Subscriptions = new List<User>();
            this.Subscribers = new List<User>();
        }

        public List<User> SubscribedTo { get; set; }

        public List<User> Subscribers
        {
            get
            {
                return this.subscribers;
            }
            set
            {
                if (value != this.subscribers)
                {
                    this.subscribers = value;

                    if (this.subscribers != null)
                    {
                        // Status is shared with Subscriptions. In LoadFromWeb, Subscriptions is
                        // assigned second, so its count decides the final message.
                        this.Status = (this.subscribers.Count > 0) ?
                            string.Empty :
                            StringLibrary.MessageNoPages;
                    }

                    base.RaisePropertyChanged(() => this.Subscribers);
                }
            }
        }

        public List<User> Subscriptions
        {
            get
            {
                return this.subscriptions;
            }
            set
            {
                if (value != this.subscriptions)
                {
                    this.subscriptions = value;

                    if (this.subscriptions != null)
                    {
                        this.Status = (this.subscriptions.Count > 0) ?
                            string.Empty :
                            StringLibrary.MessageNoPages;
                    }

                    base.RaisePropertyChanged(() => this.Subscriptions);
                }
            }
        }

        public string UserId { get; set; }
        
        public override void Load(bool isRefresh)
        {
            // Keys are built from UserId, so it must be set before Load.
            this.cacheKey = String.Format("Subscriptions_{0}", this.UserId);
            this.cacheKey1 = String.Format("Subscribers_{0}", this.UserId);

            DateTime cacheLastWriteTime;
            List<User> cachedUsers;

            if (IsoStorageFileExtensions.TryReadCache(this.cacheKey, this.LoggedInUserId, out cachedUsers, out cacheLastWriteTime))
            {
                // The empty list is assigned before the cached one, so the setter raises a change
                // for each.
                this.Subscriptions = new List<User>();

                this.Subscriptions = cachedUsers;

                // A cached time earlier than the current time forces a web load, even when the
                // entry was read.
                if (cacheLastWriteTime < DateTime.Now)
                {
                    isRefresh = true;
                }
            }
            else
            {
                // A missing cache entry also forces a web load.
                isRefresh = true;
            }

            if (IsoStorageFileExtensions.TryReadCache(this.cacheKey1, this.LoggedInUserId, out cachedUsers, out cacheLastWriteTime))
            {
                this.Subscribers = new List<User>();

                this.Subscribers = cachedUsers;

                if (cacheLastWriteTime < DateTime.Now)
                {
                    isRefresh = true;
                }
            }
            else
            {
                isRefresh = true;
            }

            // A web load runs once even when both lists asked for it, and replaces both lists.
            if (isRefresh)
            {
                this.LoadFromWeb();
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        private void LoadFromWeb()
        {
            this.IsLoading = true;

            FacebookData.Current.Multiquery(FqlQueries.GetUserSubscriptions(this.UserId), (List<object> results, Exception error) =>
            {
                this.IsLoading = false;

                if (error == null)
                {
                    ExecuteOnUIThread(() =>
                    {
                        // The multiquery results are read by position: index 2 holds the
                        // subscribers and index 3 the subscriptions.
                        this.Subscribers = results[2] as List<User>;
                        this.Subscriptions = results[3] as List<User>;

                        // Both lists are written back with the user-profile cache lifetime.
                        IsoStorageFileExtensions.WriteCache(this.cacheKey1, this.Subscribers, Constants.CacheLifetimes.UserProfile, this.LoggedInUserId);
                        IsoStorageFileExtensions.WriteCache(this.cacheKey, this.Subscriptions, Constants.CacheLifetimes.UserProfile, this.LoggedInUserId);
                    });
                }
                else
                {
                    Log.Write(error.ToString());
                    // On failure the cached lists stay shown and only Status changes, on the UI
                    // thread.
                    ExecuteOnUIThread(() =>
                    {
                        this.Status = StringLibrary.MessageUnknownError;
                    });
                }
            });
        }
    }
}
