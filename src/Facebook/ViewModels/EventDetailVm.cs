/*
 * Loads and presents one event's detail page: the event record, its guests split into four RSVP
 * lists, an invited-count summary, and the event's wall feed. The feed lives in a FeedVm that is
 * created lazily, and its Feed, IsPaginating and NewStoriesCount changes are re-raised under this
 * view model's own names. LoadAsync first gets the summary, then fills the event either from one
 * multiquery or from the in-memory Cache entry, awaits the feed load and then signals completion.
 * View-state saving and restoring is passed through to FeedVm. RSVP and post deletion go through
 * FacebookData, and their callbacks are sent to the UI dispatcher.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Facebook.Api;
using Facebook.Common;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.SocialIntergration;

#endregion

namespace Facebook.ViewModels
{
    public class EventDetailVm : LoadableViewModel, IViewStateStorage
    {
        public EventDetailVm()
        {
        }

        #region Fields

        /// <summary>
        /// Backs Event. It stays null until a load or cache restore fills it, and the RSVP methods
        /// do nothing while it is null.
        /// </summary>
        private Event newEvent;
        private string attendingStatus;
        private string maybeStatus;
        private string declinedStatus;
        private string noReplyStatus;
        private FeedVm feedVm;
        /// <summary>
        /// The four guest lists start empty and non-null, so the Any() checks never see null; they
        /// are replaced as a whole through their setters, not changed in place.
        /// </summary>
        private List<User> noReply = new List<User>();
        private List<User> maybe = new List<User>();
        private List<User> attending = new List<User>();
        private List<User> declined = new List<User>();
        /// <summary>
        /// True while the multiquery is outstanding, so the view can tell a full reload apart from
        /// a feed-only update.
        /// </summary>
        private bool isFullRefresh;

        /// <summary>
        /// Set at the start of each LoadAsync to "Events_{LoggedInUserId}". OnRsvpCompleted uses it
        /// to drop the cached events list after an RSVP changes.
        /// </summary>
        private string cacheKey;
        #endregion

        #region Properties

        /// <summary>
        /// Must be set before FeedVm is first read, because the feed copies it into UserId only
        /// when it is created; later changes do not reach the feed.
        /// </summary>
        public string EventId { get; set; }

        public FeedVm FeedVm
        {
            get
            {
                // Reading FeedVm anywhere, including the null checks further down, creates the
                // instance, so those checks always find one.
                if (feedVm == null)
                {   
                    feedVm = new FeedVm
                                 {
                                     FeedType = FeedType.EventFeed,
                                     UserId = EventId,
                                     ViewPortCacheKey = "EventDetailsFeedViewPort_{0}_{1}"
                                 };

                    // Hooked once, at creation, so the feed's changes reach bindings on this view
                    // model.
                    feedVm.PropertyChanged += FeedVm_PropertyChanged;
                }

                return feedVm;
            }
        }

        /// <summary>
        /// Re-raises the three feed properties that this class mirrors; any other property name is
        /// ignored.
        /// </summary>
        private void FeedVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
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

                default:
                    break;
            }
        }

        public ObservableCollection<Post> Feed
        {
            get { return FeedVm.Feed; }
           
        }

        public int NewStoriesCount{
            get { return FeedVm.NewStoriesCount; }

           
        }

        public Event Event
        {
            get { return newEvent; }
            set
            {
                if (value == newEvent)
                    return;

                newEvent = value;
                RaisePropertyChanged(() => Event);
                // AmHosting and InvitedByLabel are computed from Event, so they have to be raised
                // with it.
                RaisePropertyChanged(() => AmHosting);
                RaisePropertyChanged(() => InvitedByLabel);
            }
        }

        public List<User> Attending
        {
            get { return attending; }
            set
            {
                if (value == attending)
                    return;

                attending = value;
                RaisePropertyChanged(() => Attending);
                // Invited is raised again so its label is re-read, but its number comes from
                // Summary, not from these lists.
                RaisePropertyChanged(() => Invited);
            }
        }

        public List<User> Maybe
        {
            get { return maybe; }
            set
            {
                if (value == maybe)
                    return;

                maybe = value;
                RaisePropertyChanged(() => Maybe);
                RaisePropertyChanged(() => Invited);
            }
        }

        public List<User> Declined
        {
            get { return declined; }
            set
            {
                if (value == declined)
                    return;

                declined = value;
                RaisePropertyChanged(() => Declined);
                RaisePropertyChanged(() => Invited);
            }
        }

        public List<User> NoReply
        {
            get { return noReply; }
            set
            {
                if (value == noReply)
                    return;

                noReply = value;
                RaisePropertyChanged(() => NoReply);
                RaisePropertyChanged(() => Invited);
            }
        }

        public string Invited
        {
            // With Summary.Total of 42 this gives "<InvitedButtonText> (42)"; if the summary
            // failed to load and Summary is null, it shows 0.
            get { return string.Format("{0} ({1})", StringLibrary.InvitedButtonText, Summary != null ? Summary.Total : 0); }
        }

        public string AttendingStatus
        {
            get { return attendingStatus; }
            set
            {
                if (value == attendingStatus)
                    return;

                attendingStatus = value;
                RaisePropertyChanged(() => AttendingStatus);
            }
        }

        public string MaybeStatus
        {
            get { return maybeStatus; }
            set
            {
                if (value == maybeStatus)
                    return;

                maybeStatus = value;
                RaisePropertyChanged(() => MaybeStatus);
            }
        }

        public string DeclinedStatus
        {
            get { return declinedStatus; }
            set
            {
                if (value == declinedStatus)
                    return;

                declinedStatus = value;
                RaisePropertyChanged(() => DeclinedStatus);
            }
        }

        public string NoReplyStatus
        {
            get { return noReplyStatus; }
            set
            {
                if (value == noReplyStatus)
                    return;

                noReplyStatus = value;
                RaisePropertyChanged(() => NoReplyStatus);
            }
        }

        public bool AmHosting
        {
            get
            {
                if (Event == null)
                    return false;

                // Compares against CurrentUser.UserId, while the load path sets CanRespond from
                // LoggedInUserId.
                return Event.HostId == CurrentUser.UserId;
            }
        }

        public string InvitedByLabel
        {
            get { return !AmHosting ? StringLibrary.LabelInvitedBy : StringLibrary.LabelYouAreHosting; }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises a change, even when the value is the
        /// same.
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

        public bool IsPaginating
        {
            get { return FeedVm.IsPaginating; }
        }

        /// <summary>
        /// Raises no change itself, so each place that assigns it raises Invited straight after.
        /// </summary>
        public EventSummary Summary { get; set; }

        public bool DataWasRestored
        {
            get
            {
                if (FeedVm == null)
                    return false;
                return FeedVm.DataWasRestored;
            }

            set
            {
                if (FeedVm != null)
                    FeedVm.DataWasRestored = value;
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// The state methods pass through to FeedVm, so only feed state is saved here; event data
        /// comes back from Cache instead.
        /// </summary>
        public T LoadState<T>() where T : IBinarySerializable, new()
        {
            return FeedVm != null ? FeedVm.LoadState<T>() : default(T);
        }

        public string GetItemID(object dataItem)
        {
            string itemID = null;

            if (FeedVm != null)
                itemID = FeedVm.GetItemID(dataItem);

            return itemID;
        }

        public object LoadDataItem(string dataID)
        {
            object dataItem = null;

            if (FeedVm != null)
                dataItem = FeedVm.LoadDataItem(dataID);

            return dataItem;
        }

        public void SaveState(IBinarySerializable viewData)
        {
            if (FeedVm != null)
                FeedVm.SaveState(viewData);
        }

        /// <summary>
        /// Starts the async load and drops the returned task, so callers cannot await it or see its
        /// exceptions.
        /// </summary>
        public override void Load(bool isRefresh)
        {
            LoadAsync(isRefresh);
        }

        public async Task LoadAsync(bool isRefresh)
        {
            // Only the network path sets IsLoading, and the query callback clears it, so this
            // blocks a second load only while the multiquery is in flight.
            if (IsLoading) return;

            cacheKey = string.Format("Events_{0}", LoggedInUserId);
            // Becomes true once event data is present, either at once from the cache or after a
            // good query, and false on failure; the last line of this method waits on it before
            // reporting success.
            var eventLoaded = new TaskCompletionSource<bool>();
            object data;
            // The cache holds one CachedEvent per event id, under "Event_{EventId}".
            var isCached = Cache.Current.TryGet(string.Format("Event_{0}", EventId), out data);

            // The summary is fetched on a refresh or the first time. LoadSummary returns null on
            // failure, so Summary can stay null here and is tried again below.
            if (isRefresh || Summary == null)
            {
                Summary = await LoadSummary(EventId);
                RaisePropertyChanged(() => Invited);
            }

            if (isRefresh || !isCached)
            {
                IsLoading = true;
                IsFullRefresh = true;

                // Clears the old event and guests before the query, so the page shows nothing
                // stale while it loads.
                Event = null;
                Attending = new List<User>();
                Maybe = new List<User>();
                Declined = new List<User>();
                NoReply = new List<User>();

                // Sent with the multiquery as an extra request parameter.
                KeyValuePair<string, string> dateTimeV2 = new KeyValuePair<string, string>("migrations_override", "{\"events_timezone\":true}");
                // A second try when the fetch above gave null, or when it was skipped.
                if (Summary == null)
                {
                    Summary = await LoadSummary(EventId);
                    RaisePropertyChanged(() => Invited);
                }

                // As the casts below show, the callback gets positional results: events,
                // privacies, members and users, at indexes 0 to 3.
                FacebookData.Current.Multiquery(FqlQueries.GetEvent(EventId, 10), async (results, error) =>
                {
                    // Cleared before anything else, so the loading state ends on success and on
                    // failure alike.
                    IsLoading = false;
                    IsFullRefresh = false;

                    if (error == null)
                    {
                        try
                        {
                            var events = (List<Facebook.Models.Event>)results[0];
                            var privacies = (List<User>)results[1];
                            var eventMembers = (List<EventMember>)results[2];
                            var users = (List<User>)results[3];

                            // An empty events result throws here, and the catch below reports a
                            // failed load.
                            var ev = events[0];
                            // The host cannot RSVP to their own event.
                            ev.CanRespond = ev.HostId != LoggedInUserId;

                            // A non-empty second result marks the host as a user and takes the
                            // first row's thumbnail; an empty one marks it as a page.
                            if (privacies.Any())
                            {
                                ev.HostType = EventHostType.user;
                                ev.HostImage = privacies[0].UserThumbnailUri;
                            }
                            else
                            {
                                ev.HostType = EventHostType.page;
                            }

                            // An inner join of members to users on UserId, ordered by name, so
                            // each RSVP list comes out alphabetical and members with no user row
                            // are dropped. It is not materialized, so the join runs again for
                            // FirstOrDefault and for each of the four Where calls.
                            var joinedAll = eventMembers.Join(
                               users,
                               r => r.UserId,
                               m => m.UserId,
                               (r, m) => new { r, m }).OrderBy(a => a.m.Name).Select(a => new { Rsvp = a.r, User = a.m });

                            // The logged-in user's own membership row gives the event's Rsvp; if
                            // there is no row, Rsvp keeps the value it came with.
                            var me = joinedAll.FirstOrDefault(r => r.User.UserId == LoggedInUserId);

                            if (me != null)
                                ev.Rsvp = me.Rsvp.RsvpStatus;

                            if (Summary != null)
                            {
                                ev.TotalInvited = Summary.Total;
                            }
                            // Kept in Cache so a later load that is not a refresh can skip the
                            // query; the "unsure" status fills the Maybe list.
                            var eventToCache = new CachedEvent
                            {
                                Event = ev,
                                Attending = joinedAll.Where(r => r.Rsvp.RsvpStatus == RsvpType.attending).Select(r => r.User).ToList(),
                                Maybe = joinedAll.Where(r => r.Rsvp.RsvpStatus == RsvpType.unsure).Select(r => r.User).ToList(),
                                Declined = joinedAll.Where(r => r.Rsvp.RsvpStatus == RsvpType.declined).Select(r => r.User).ToList(),
                                NoReply = joinedAll.Where(r => r.Rsvp.RsvpStatus == RsvpType.noreply).Select(r => r.User).ToList()
                            };

                            // Cached before the view properties are assigned, under the same key
                            // that the lookup at the top of LoadAsync reads.
                            Cache.Current.Set(string.Format("Event_{0}", EventId), eventToCache);

                            Attending = eventToCache.Attending;
                            Maybe = eventToCache.Maybe;
                            Declined = eventToCache.Declined;
                            NoReply = eventToCache.NoReply;

                            // A status is null when its list has guests and the no-guests message
                            // otherwise. For example, zero attending users show MessageNoGuests
                            // under Attending.
                            AttendingStatus = Attending.Any() ? null : StringLibrary.MessageNoGuests;
                            MaybeStatus = Maybe.Any() ? null : StringLibrary.MessageNoGuests;
                            DeclinedStatus = Declined.Any() ? null : StringLibrary.MessageNoGuests;
                            NoReplyStatus = NoReply.Any() ? null : StringLibrary.MessageNoGuests;

                            Status = string.Empty;
                            // Assigned after the lists, so AmHosting and InvitedByLabel are raised
                            // with the full data in place.
                            Event = ev;

                            if (AppAndUserSettings.UserSettings.SocialIntegration)
                            {
                                // Awaited before eventLoaded completes, so the success
                                // notification waits for the sync.
                                await SyncHelper.SyncEvent(Event);
                            }

                            eventLoaded.TrySetResult(true);
                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                            // On failure all four status texts show the load-failed message,
                            // NotifyLoadComplete(false) is sent here, and eventLoaded is set to
                            // false so the end of LoadAsync sends no success.
                            SetDataLoadFailedStatus();
                            NotifyLoadComplete(false);
                            eventLoaded.TrySetResult(false);
                        }
                    }
                    else
                    {
                        Log.Write(error.ToString());
                        SetDataLoadFailedStatus();
                        NotifyLoadComplete(false);
                        eventLoaded.TrySetResult(false);
                    }

                }, new List<KeyValuePair<string, string>> { dateTimeV2 });
            }
            else
            {
                // On the cache path completion is signalled at once, even when an Event is already
                // held.
                eventLoaded.TrySetResult(true);
                // Copies from the cache only when nothing is shown yet, so returning to a page
                // that is already filled does not reset it.
                if (Event == null)
                {
                    var ev = (CachedEvent)data;

                    Event = ev.Event;
                    Attending = ev.Attending;
                    Maybe = ev.Maybe;
                    Declined = ev.Declined;
                    NoReply = ev.NoReply;

                    AttendingStatus = Attending.Any() ? null : StringLibrary.MessageNoGuests;
                    MaybeStatus = Maybe.Any() ? null : StringLibrary.MessageNoGuests;
                    DeclinedStatus = Declined.Any() ? null : StringLibrary.MessageNoGuests;
                    NoReplyStatus = NoReply.Any() ? null : StringLibrary.MessageNoGuests;
                }
            }

            // The feed loads after the event branch has started, and its load is awaited before
            // completion is reported.
            var isSuccess = await FeedVm.AwaitLoad(isRefresh);
            // Waits for the multiquery callback when that path ran, and reports success only if
            // the event data loaded.
            if (await eventLoaded.Task)
                this.NotifyLoadComplete(true);
        }

        public static async Task<EventSummary> LoadSummary(string eventId)
        {
            try
            {
                var completionSource = new TaskCompletionSource<GraphApiEventSummary>();
                // With limit=0 and summary=1 the Graph request asks only for the invitee summary,
                // not the list. GraphGet completes the passed completion source.
                FacebookData.Current.GraphGet(string.Format("/{0}/invited?limit=0&summary=1", eventId), completionSource);
                var summary = await completionSource.Task;
                return summary.Summary;
            }
            catch (Exception e)
            {
                // Any failure, including a faulted completion source, is logged and turned into a
                // null return.
                Log.Write("Problem Loading Event Detail Summary " + e.ToString());
            }

            return null;
        }

        public override void UnwireEventHandlers()
        {
            
        }

        public void DeletePost(string postId, Action<bool, bool> onComplete)
        {
            // Counts as deleted only when the response is non-null and its Result is true.
            FacebookData.Current.Delete<BooleanResponse>(postId, (r, e, h) => OnDeleteComplete(r != null && r.Result, postId, e, h, onComplete));

        }

        /// <summary>
        /// Feed is an observable collection bound to the UI, so removing from it and every
        /// uiCallback run through the Deployment dispatcher. A post that is not in the local feed
        /// still reports success.
        /// </summary>
        public void OnDeleteComplete(bool result, string postId, Exception error, bool errorHandled, Action<bool, bool> uiCallback)
        {
            if (error == null && result)
            {
                try
                {
                    Action del = null;
                    // The post is looked up on the calling thread, and only the removal is
                    // dispatched.
                    var deletedPost = Feed.FirstOrDefault(item => item.PostId == postId);

                    if (deletedPost != null)
                        Deployment.Current.Dispatcher.BeginInvoke(del = () =>
                        {
                            Feed.Remove(deletedPost);

                            if (uiCallback != null)
                            {
                                uiCallback(true, errorHandled);
                            }
                        });
                    else if (uiCallback != null)
                        Deployment.Current.Dispatcher.BeginInvoke(() => uiCallback(true, errorHandled));
                }
                catch (Exception ieException)
                {
                    Log.Write(ieException.ToString());

                    if (uiCallback != null)
                    {
                        Action del = null;
                        Deployment.Current.Dispatcher.BeginInvoke(del = () => uiCallback(false, errorHandled));
                    }
                }
            }
            else
            {
                if (error != null) Log.Write(error.ToString());

                if (uiCallback != null)
                {
                    Action del = null;
                    Deployment.Current.Dispatcher.BeginInvoke(del = () => uiCallback(false, errorHandled));
                }
            }
        }

        /// <summary>
        /// Each RSVP posts to the matching edge of the event (attending, maybe or declined). While
        /// no Event is loaded nothing is sent and onComplete is never called.
        /// </summary>
        public void RsvpAttending(Action<bool, bool> onComplete)
        {
            if (newEvent != null)
                FacebookData.Current.Post<BooleanResponse>(newEvent.EventId + "/attending", (r, e, h) => OnRsvpCompleted(r, e, h, onComplete));
        }

        public void RsvpMaybe(Action<bool, bool> onComplete)
        {
            if (newEvent != null)
                FacebookData.Current.Post<BooleanResponse>(newEvent.EventId + "/maybe", (r, e, h) => OnRsvpCompleted(r, e, h, onComplete));
        }

        public void RsvpDeclined(Action<bool, bool> onComplete)
        {
            if (newEvent != null)
                FacebookData.Current.Post<BooleanResponse>(newEvent.EventId + "/declined", (r, e, h) => OnRsvpCompleted(r, e, h, onComplete));
        }

        #endregion

        /// <summary>
        /// Sets the failed flag and replaces all four status texts, so the guest tabs show the
        /// failure and not an empty list.
        /// </summary>
        private void SetDataLoadFailedStatus()
        {
            DataLoadFailed = true;
            AttendingStatus = StringLibrary.MessageLoadFailed;
            MaybeStatus = StringLibrary.MessageLoadFailed;
            DeclinedStatus = StringLibrary.MessageLoadFailed;
            NoReplyStatus = StringLibrary.MessageLoadFailed;
        }

        private void OnRsvpCompleted(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            // response is read only when error is null. A null response with no error would throw
            // here.
            if (error == null && response.Result)
            {
                try
                {
                    // Reloads this event and bypasses its cache because the load is a refresh. The
                    // task is not awaited, so onComplete can run before the reload ends; if a load
                    // is already running, Load returns at once.
                    Load(true);
                    // Drops the events list cached under cacheKey, both in memory and through
                    // DeleteCache with the user id, so the list shows the new RSVP.
                    Cache.Current.Invalidate(cacheKey);
                    cacheKey.DeleteCache(LoggedInUserId);

                    if (onComplete != null)
                    {
                        Action del = null;
                        Deployment.Current.Dispatcher.BeginInvoke(del = () => onComplete(true, handledError));
                    }
                }
                catch (Exception ieException)
                {
                    Log.Write(ieException.ToString());

                    if (onComplete != null)
                    {
                        Action del = null;
                        Deployment.Current.Dispatcher.BeginInvoke(del = () => onComplete(false, handledError));
                    }
                }
            }
            else
            {
                if (error != null) Log.Write(error.ToString());

                if (onComplete != null)
                {
                    Action del = null;
                    Deployment.Current.Dispatcher.BeginInvoke(del = () => onComplete(false, handledError));
                }
            }
        }
    }
}
