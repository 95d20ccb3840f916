/*
 * Loads the logged-in user's upcoming events and shows them both as a flat list and grouped for
 * display. Load tries a per-user key in the in-memory cache first, then the isolated-storage
 * cache, and only then the web; a refresh goes straight to the web. LoadFromWeb runs one
 * multiquery, merges its three result lists into the events and writes them to both caches.
 * AwaitLoad wraps the same web load in a task that reports success and skips the cache writes.
 * Setting Events updates Status and also notifies GroupedEvents, which is rebuilt from the list on
 * every read.
 */
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Facebook.ViewModels
{
    public class EventListVm : LoadableViewModel
    {
        private bool isFullRefresh;

        private List<Event> events;
        /// <summary>
        /// Per-user key set at each Load and shared by the memory cache and the storage cache.
        /// </summary>
        private string cacheKey;

        #region Observable Properties

        /// <summary>
        /// Set by LoadFromWeb and cleared by its callback whatever the outcome, so it is true only
        /// while a web load is pending.
        /// </summary>
        public bool IsFullRefresh
        {
            get { return isFullRefresh; }
            set
            {
                isFullRefresh = value;
                RaisePropertyChanged(() => IsFullRefresh);
            }
        }

        public List<Event> Events
        {
            get { return events; }
            set
            {
                // Assigning the same list instance is ignored and raises no notifications, so
                // bound views only refresh when a new list is assigned.
                if (value == events)
                    return;

                events = value;
                // A null list leaves Status unchanged; an empty one shows the no-upcoming-events
                // message.
                if (events != null)
                    Status = events.Any() ? string.Empty : StringLibrary.MessageNoUpcomingEvents;

                RaisePropertyChanged(() => Events);
                // GroupedEvents is derived from the events field, so it must be notified with
                // every change.
                RaisePropertyChanged(() => GroupedEvents);
            }
        }

        public IEnumerable<EventsInGroup> GroupedEvents
        {
            get
            {
                if (events == null)
                    return null;

                // A new grouping is built on each read, so the today and tomorrow buckets are
                // computed against the clock at that moment.
                return new EventsByMonth(events);
            }
        }

        private Visibility panelVisibility;
        public Visibility PanelVisibility
        {
            get { return panelVisibility; }
            set
            {
                panelVisibility = value;
                RaisePropertyChanged(() => PanelVisibility);
            }
        }

        #endregion Observable Properties

        public override void Load(bool isRefresh)
        {
            // A load already in progress wins; this call is dropped rather than queued.
            if (IsLoading)
                return;

            // For example, user id 42 gives the key Events_42.
            cacheKey = string.Format("Events_{0}", LoggedInUserId);

            if (isRefresh)
            {
                LoadFromWeb();
                return;
            }

            List<Event> cachedEvents;
            if (Cache.Current.TryGet(cacheKey, out cachedEvents))
            {
                // Cached data only fills an unset or empty list, so events already on screen are
                // not replaced by a cached copy.
                if (events == null || !events.Any())
                    Events = cachedEvents;
            }
            else
            {
                List<Event> storageEvents;
                DateTime refreshTime;
                if (IsoStorageFileExtensions.TryReadCache(cacheKey, LoggedInUserId, out storageEvents, out refreshTime))
                {
                    if (events == null || !events.Any())
                    {
                        // Seeds the memory cache with the stored refresh time, so the next Load is
                        // served from memory instead of reading storage again.
                        Cache.Current.Set(cacheKey, storageEvents, refreshTime);
                        Events = storageEvents;
                    }
                }
                else
                {
                    // Neither cache has data, so the web is queried even though no refresh was
                    // asked for.
                    LoadFromWeb();
                }
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        public Task<bool> AwaitLoad()
        {
            // The task result is true once events are set, and false on a query error or on an
            // exception while processing the results.
            var tcs = new TaskCompletionSource<bool>();
            LoadFromWeb(tcs);
            return tcs.Task;
        }

        public void LoadFromWeb(TaskCompletionSource<bool> tcs = null)
        {
            // Events is cleared before Status is set because the setter puts the no-upcoming
            // message on an empty list, which the next line then replaces with the loading
            // message.
            Events = new List<Event>();
            Status = StringLibrary.MessageLoading;
            IsLoading = true;
            IsFullRefresh = true;

            // Passed to the multiquery as an extra request parameter.
            var migrationOverride = new KeyValuePair<string, string>("migrations_override", "{\"events_timezone\":true}");

            FacebookData.Current.Multiquery(FqlQueries.GetUpcomingEvents(LoggedInUserId), (List<object> results, Exception error) =>
            {
                // Both flags are cleared before the outcome is checked, so they reset on success
                // and on failure alike.
                IsLoading = false;
                IsFullRefresh = false;
                if (error == null)
                {
                    try
                    {
                        // Results are read by position: 0 holds events, 1 the user's memberships
                        // and 2 the hosts; a wrong cast or a short list throws and is handled by
                        // the catch below.
                        var events = (List<Event>)results[0];
                        // Drops events that start before midnight today and sorts the rest by
                        // start time.
                        events = events.Where(e => e.StartTime >= DateTime.Today).OrderBy(e => e.StartTime).ToList();
                        var hosts = (List<User>)results[2];
                        var userEventStatuses = (List<EventMember>)results[1];

                        events.ForEach(e =>
                        {
                            // The first membership for the event supplies the user's RSVP; without
                            // one the event keeps its own Rsvp value.
                            var u = userEventStatuses.FirstOrDefault(u2 => u2.EventId == e.EventId);
                            if (u != null)
                            {
                                e.Rsvp = u.RsvpStatus;
                            }
                            // Only events hosted by someone other than the logged-in user can be
                            // answered.
                            e.CanRespond = e.HostId != LoggedInUserId;
                            var h = hosts.FirstOrDefault(u2 => u2.UserId == e.HostId);
                            if (h != null && h.PictureSquare != null)
                            {
                                e.HostThumbnailUri = h.PictureSquare;
                            }
                        });

                        // Only a plain web load writes the caches; loads started through AwaitLoad
                        // leave them untouched.
                        if (tcs == null)
                        {
                            IsoStorageFileExtensions.WriteCache(cacheKey, events, Common.Constants.CacheLifetimes.Events, LoggedInUserId);
                            // The memory entry is set without a refresh time, while the storage
                            // copy gets the events cache lifetime.
                            Cache.Current.Set(cacheKey, events);
                        }

                        Events = events;
                        if (tcs != null)
                            tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.ToString());
                        DataLoadFailed = true;
                        if (tcs != null)
                            tcs.SetResult(false);
                    }
                }
                else
                {
                    Log.Write(error.ToString());
                    DataLoadFailed = true;

                    if (tcs != null)
                        tcs.SetResult(false);
                }
            }, new List<KeyValuePair<string, string>> { migrationOverride });
        }
    }
}
