/*
 * Keeps the logged-in user's notification list, its unread count and its read state in step with
 * the service. Load fills the list from the in-memory cache, or else from the per-user disk cache.
 * It fetches from the web when the cached data is expired or a refresh is asked for. Otherwise it
 * runs a caller callback or stops the page-load timing scenario. Web results are filtered, joined
 * with sender details, written to both caches and assigned to Notifications. Marking one
 * notification read updates its flag and rewrites both caches, while marking all read posts every
 * unread id and reloads from the web ten seconds later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Facebook.Api;
using static Facebook.Common.Constants;
using Facebook.Common.Instrumentation;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;

namespace Facebook.ViewModels
{
    using Notification = Facebook.Models.Notification;
    public class NotificationListVm : LoadableViewModel
    {
        private List<Notification> notifications = new List<Notification>();
        private string cacheKey;
        private bool isFullRefresh;

        /// <summary>
        /// Set true whenever Load starts a web fetch, and nothing in this class sets it back to
        /// false. Once it is set, later cache-only loads run the supplied callback instead of
        /// stopping the timer.
        /// </summary>
        public bool NeedToTellFacebookAsMarkAsSeen
        {
            get;
            set;
        }
        /// <summary>
        /// True only while LoadFromWeb's query runs. It is set before the query and cleared as the
        /// callback begins.
        /// </summary>
        public bool IsFullRefresh
        {
            get { return isFullRefresh; }
            set
            {
                if (isFullRefresh != value)
                {
                    isFullRefresh = value;
                    RaisePropertyChanged(() => IsFullRefresh);
                }
            }
        }
        /// <summary>
        /// True after a web load assigns the list, false after a cached list is assigned.
        /// </summary>
        public bool NotificationsFromWeb { get; set; }
        public List<Notification> Notifications
        {
            get
            {
                return notifications;
            }
            // A new list raises change events for both the list and UnreadCount, since the count
            // is computed from it. An empty list shows the no-notifications message.
            set
            {
                if (value != notifications)
                {
                    notifications = value;
                    if (notifications != null)
                    {
                        Status = notifications.Count > 0 ? String.Empty : StringLibrary.MessageNoNotifications;
                    }
                    RaisePropertyChanged(() => Notifications);
                    RaisePropertyChanged(() => UnreadCount);
                }
            }
        }

        /// <summary>
        /// Counted again on each read. Its only change event comes from the Notifications setter.
        /// </summary>
        public int UnreadCount
        {
            get { return notifications.Count(x => x.IsUnread); }
        }

        public void Load(bool isRefresh, Action tellFacebookWeHaveSeenNotification)
        {
            if (IsLoading)
                return;

            cacheKey = String.Format("Notifications_{0}", LoggedInUserId);

            DateTime experitionTime;
            bool isExperied;
            List<Notification> memoryNotifications;
            List<Notification> cachedNotifications;
            // A memory hit with an empty list counts as a miss and falls through to the disk
            // cache. Cached data replaces only an empty view, so a list already shown stays until
            // a web load replaces it.
            if (Cache.Current.TryGet(cacheKey, out memoryNotifications, out isExperied) && memoryNotifications.Any())
            {
                if (NotificationsCollectionHasNoData())
                {
                    Notifications = memoryNotifications;
                    NotificationsFromWeb = false;
                }
            }
            else if (IsoStorageFileExtensions.TryReadCache(cacheKey, LoggedInUserId, out cachedNotifications, out experitionTime, out isExperied) && NotificationsCollectionHasNoData())
            {
                Cache.Current.Set(cacheKey, cachedNotifications, experitionTime);
                Notifications = cachedNotifications;
                NotificationsFromWeb = false;
            }

            // isExperied comes from whichever cache lookup ran last. An expired memory entry, or
            // an expired disk entry after a memory miss, therefore triggers a web load even
            // without a refresh.
            if (isExperied || isRefresh)
            {
                NeedToTellFacebookAsMarkAsSeen = true;
                LoadFromWeb(tellFacebookWeHaveSeenNotification);
            }
            else
            {
                if (NeedToTellFacebookAsMarkAsSeen && (tellFacebookWeHaveSeenNotification != null))
                    tellFacebookWeHaveSeenNotification();
                else
                    // Since we did not call out LoadFromWeb to download more data, close the call that we checked the time
                    PerformanceTimer.StopTimingScenario(TimerScenario.NotificationPageLoad);                

            }

        }

        public override void Load(bool isRefresh)
        {
            Load(isRefresh, null);
        }

        public override void UnwireEventHandlers()
        {
            
        }

        public void MarkAllRead()
        {
            // ids is a lazy query over the current list. Any and ToArray each enumerate it, and
            // unread ids 11 and 42 produce the value "11,42".
            var ids = notifications.Where(n => n.IsUnread).Select(n => n.Id);
            if (ids.Any())
            {
                FacebookData.Current.Post<BooleanResponse>("notifications.markRead", new Dictionary<string, string>
                {
                    {
                        "notification_ids", String.Join(",", ids.ToArray())
                    }
                }, MarkAllReadResponse);
            }
        }

        /// <summary>
        /// Replaces the backing field directly, so no change event fires for Notifications or
        /// UnreadCount and Status is kept. The next Load then treats the list as empty and accepts
        /// cached data.
        /// </summary>
        public void Reset()
        {
            notifications = new List<Notification>();
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; any failure is caught and logged here.
        /// Only a non-null, unread notification with a non-blank id is sent.
        /// </summary>
        public async void MarkAsRead(Notification notification)
        {
            if (notification != null && !string.IsNullOrWhiteSpace(notification.Id) && notification.IsUnread)
            {
                try
                {
                    var response = await FacebookData.Current.Post<BooleanResponse>("notifications.markRead", new Dictionary<string, string>
                    {
                        { "notification_ids", notification.Id }
                    });
                    if (response != null && response.Result)
                    {
                        notification.IsUnread = false;
                        // The flag is changed on the object already in the list, so the whole list
                        // is rewritten to both caches to keep the change across loads.
                        WriteToCache(Notifications);
                    }
                    else
                    {
                        Log.Write("Error marking notification as read. Notification id: {0}.", notification.Id);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Error marking notification as read. Notification id: {0}. Error: {1}", notification.Id, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a copy instead of editing the service object. A null user gives an empty sender
        /// name and picture; the join in LoadFromWeb passes one for a sender with no matching user.
        /// </summary>
        private Notification FillNotification(Notification n, User u)
        {
            Notification not = new Notification
                                    {
                                        BodyHtml = n.BodyHtml,
                                        BodyText = n.BodyText,
                                        EpochCreatedTime = n.EpochCreatedTime,
                                        CreatedTime = n.CreatedTime,
                                        Icon = n.Icon,
                                        Id = n.Id,
                                        IsUnread = n.IsUnread,
                                        Link = n.Link,
                                        SenderId = n.SenderId,
                                        TitleHtml = n.TitleHtml,
                                        TitleText = n.TitleText,
                                        ObjectId = n.ObjectId,
                                        ObjectType = n.ObjectType,
                                        EpochUpdatedTime = n.EpochUpdatedTime,
                                        UpdatedTime = n.UpdatedTime,
                                        Sender = u == null ? string.Empty : u.Name,
                                        SenderPicture = u == null ? string.Empty : u.PictureBig,
                                    };
            return not;
        }

        private void LoadFromWeb(Action tellFacebookWeHaveSeenNotification)
        {
            // Clearing first makes the setter show the no-notifications message, which the next
            // line blanks. The view is then empty, with no message, while loading.
            Notifications = new List<Notification>();
            Status = string.Empty;
            IsLoading = true;
            IsFullRefresh = true;

            try
            {
                FacebookData.Current.Multiquery(FqlQueries.GetNotifications(), (List<object> results, Exception error) =>
                {
                    IsLoading = false;
                    IsFullRefresh = false;
                    if (error == null)
                    {
                        try
                        {
                            var notes = results[0] as List<Notification>;
                            var users = results[1] as List<User>;

                            // Drops video notifications, matched by object type, object id or
                            // link.
                            notes = notes.Where(n => n.ObjectType != "video" && n.ObjectId != "video" && !n.Link.Contains("www.facebook.com/video/video.php")).ToList();

                            // Pairs each notification with every user whose UserId equals its
                            // SenderId. DefaultIfEmpty keeps a notification with no match as one
                            // pair with a null user. Sender "7" with one user "7" yields one
                            // filled notification, and sender "9" with no user yields one with
                            // empty sender fields.
                            var finalNotifications = notes.SelectMany(n => users.Where(u => u.UserId == n.SenderId).DefaultIfEmpty(), FillNotification).ToList();

                            WriteToCache(finalNotifications);
                            NotificationsFromWeb = true;

                            Notifications = finalNotifications;

                            // The seen callback runs only after the new list is cached and shown.
                            if (tellFacebookWeHaveSeenNotification != null)
                            {
                                tellFacebookWeHaveSeenNotification();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex.ToString());
                            DataLoadFailed = true;
                        }
                    }
                    else
                    {
                        Log.Write(error.ToString());
                        DataLoadFailed = true;
                    }
                }, null);
            }
            catch (Exception ex)
            {
                // Handles exceptions thrown while issuing the query, outside the callback. It
                // clears IsLoading so the guard at the start of Load does not block later loads.
                Log.Write("Problem loading notifications: " + ex.ToString());
                DataLoadFailed = true;
                IsLoading = false;
            }
        }

        private void WriteToCache(IEnumerable<Notification> notificationsToCache)
        {
           
            // The disk copy expires after the notifications lifetime; the memory copy is set
            // without an expiry.
            IsoStorageFileExtensions.WriteCache(cacheKey, 
                                            notificationsToCache, 
                                            CacheLifetimes.Notifications, 
                                            LoggedInUserId);         


            Cache.Current.Set(cacheKey, notificationsToCache);
        }

        private void MarkAllReadResponse(BooleanResponse result, Exception error, bool handledError)
        {
            if (error == null && result != null && result.Result)
            {
                try
                {
                    // The timer is created on the UI dispatcher thread. After ten seconds it runs
                    // a full web reload, which picks up the read state from the service.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        new Timeout(() => Load(true), TimeSpan.FromSeconds(10));
                    });
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                }
            }
            else if (error != null)
            {
                Facebook.Services.Log.Write(error.ToString());
            }
        }

        /// <summary>
        /// This check simply looks if there is data in in the notifications collection
        /// </summary>
        private bool NotificationsCollectionHasNoData()
        {
            return notifications == null || !notifications.Any();
        }
    }
}
