/*
 * Backs an event's guest list screen: it loads the event's members one RSVP filter at a time from
 * the Graph API in pages of 50, keeps a separate observable collection per filter, and refreshes
 * the event details through an FQL multiquery. Load passes straight to LoadAsync, which reads the
 * flags set by its callers to decide whether to fetch. The filter-switch methods set
 * SelectedRsvpFilter and IsSwitchingFeedFilter, NextPage sets IsMovingToNextPage, and a successful
 * RSVP calls Load with a refresh. NextPageKey holds one paging cursor per filter;
 * UpdateNextPagingKey writes it, and GetPageOfEventMembers and WeHaveMoreDataForThisFilter read
 * it. Results are cached per event under an "Event_" key, so a later first load can restore them
 * without a network call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Facebook.Api;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using System.Windows;
using System.Windows.Threading;

namespace Facebook.ViewModels
{
    /// <summary>
    /// Load, IsLoading, Status, DataLoadFailed and LoggedInUserId are not declared here; this class
    /// drives them from its own fetch flow.
    /// </summary>
    public class EventInviteesVm : LoadableViewModel
    {
        /// <summary>
        /// Backing field for Event. LoadAsync tests it for null to tell a first load from a later
        /// one, and the RSVP methods read its EventId.
        /// </summary>
        private Event newEvent;

        #region Member variables

        /// <summary>
        /// Invitees exposes only a getter, so LoadAsync replaces this field directly on refresh and
        /// UpdateCollectionForFilter appends to it for the Invited filter.
        /// </summary>
        private ObservableCollection<User> invitees;
        private bool isPaginating;
        #endregion

        #region Paging properties - needed for paginating properly with graph API events seen below

        /// <summary>
        /// One Graph API "after" cursor per RSVP filter. A null entry means the next request for
        /// that filter starts from the first page.
        /// </summary>
        public Dictionary<RsvpType, string> NextPageKey { get; set; }

        /// <summary>
        /// Decides which edge is requested, which collection receives a page and which summary
        /// count is checked for more data.
        /// </summary>
        public RsvpType SelectedRsvpFilter { get; set; }

        /// <summary>
        /// Set by NextPage to force a fetch even when cached data exists; UpdateNextPagingKey
        /// clears it after each page response.
        /// </summary>
        public bool IsMovingToNextPage { get; set; }

        /// <summary>
        /// Set by the Load* filter methods to force a fetch; LoadAsync clears it once the page has
        /// been handled.
        /// </summary>
        public bool IsSwitchingFeedFilter { get; set; }

        #endregion

        #region Properties

        public Event Event
        {
            get
            {
                return newEvent;
            }
            set
            {
                if (value == newEvent)
                    return;
                newEvent = value;
                // The view is notified only when a different instance is assigned, as when the FQL
                // callback supplies fresh details.
                RaisePropertyChanged(() => Event);
            }
        }

        public EventSummary Summary { get; set; }

        public String EventId { get; set; }

        /// <summary>
        /// True while a follow-on page is being requested; LoadAsync resets it after handling the
        /// page.
        /// </summary>
        public bool IsPaginating
        {
            get
            {
                return isPaginating;
            }
            set
            {
                if (isPaginating != value)
                {
                    isPaginating = value;
                    RaisePropertyChanged(() => IsPaginating);
                }
            }
        }

        public ObservableCollection<User> Attending
        {
            get
            {
                return attending;
            }
            set
            {
                if (value == attending)
                    return;
                attending = value;
                RaisePropertyChanged(() => Attending);
                // The count text reads this collection's owner state, so it is re-announced
                // together with the collection.
                RaisePropertyChanged(() => AttendingCount);
                RaisePropertyChanged(() => Invitees); // For UI updates
            }
        }
        private ObservableCollection<User> attending = new ObservableCollection<User>();

        /// <summary>
        /// Shows the summary's attending total in brackets after a leading space, e.g. a summary
        /// count of 12 gives " (12)". It stays empty until LoadAsync has fetched Summary, after
        /// which all five count properties are re-announced.
        /// </summary>
        public string AttendingCount
        {
            get
            {
                if (Summary == null)
                    return string.Empty;
                return string.Format(" ({1})", Attending == null ? 0 : Attending.Count, Summary.AttendingCount);
            }
        }

        public ObservableCollection<User> Maybe
        {
            get
            {
                return maybe;
            }
            set
            {
                if (value == maybe)
                    return;
                maybe = value;
                RaisePropertyChanged(() => Maybe);
                RaisePropertyChanged(() => MaybeCount);
                RaisePropertyChanged(() => Invitees); // For UI updates
            }
        }
        private ObservableCollection<User> maybe = new ObservableCollection<User>();
        /// <summary>
        /// Same pattern as AttendingCount, using Summary.MayBeCount.
        /// </summary>
        public string MaybeCount
        {
            get
            {
                if (Summary == null)
                    return string.Empty;
                return string.Format(" ({1})", Maybe == null ? 0 : Maybe.Count, Summary.MayBeCount);
            }
        }

        public ObservableCollection<User> Declined
        {
            get
            {
                return declined;
            }
            set
            {
                if (value == declined)
                    return;
                declined = value;
                RaisePropertyChanged(() => Declined);
                RaisePropertyChanged(() => Invitees); // For UI updates
            }
        }
        private ObservableCollection<User> declined = new ObservableCollection<User>();
        /// <summary>
        /// Same pattern as AttendingCount, using Summary.DeclinedCount.
        /// </summary>
        public string DeclinedCount
        {
            get
            {
                if (Summary == null)
                    return string.Empty;
                return string.Format(" ({1})", Declined == null ? 0 : Declined.Count, Summary.DeclinedCount);
            }
        }

        public ObservableCollection<User> NoReply
        {
            get
            {
                return noReply;
            }
            set
            {
                if (value == noReply)
                    return;
                noReply = value;
                RaisePropertyChanged(() => NoReply);
                RaisePropertyChanged(() => Invitees); // For UI updates
            }
        }
        private ObservableCollection<User> noReply = new ObservableCollection<User>();
        /// <summary>
        /// Same pattern as AttendingCount, using Summary.NoReplyCount.
        /// </summary>
        public string NoReplyCount
        {
            get
            {
                if (Summary == null)
                    return string.Empty;
                return string.Format(" ({1})", NoReply == null ? 0 : NoReply.Count, Summary.NoReplyCount);
            }
        }

        /// <summary>
        /// Holds the Invited filter's rows. Reassigning the backing field raises nothing by itself,
        /// so LoadAsync raises Invitees after adding a non-empty page.
        /// </summary>
        public ObservableCollection<User> Invitees
        {
            get
            {
                return invitees;
            }
        }

        /// <summary>
        /// Same pattern as AttendingCount, using Summary.Total.
        /// </summary>
        public string InvitesCount
        {
            get
            {
                if (Summary == null)
                    return string.Empty;
                return string.Format(" ({1})", Invitees == null ? 0 : Invitees.Count, Summary.Total);
            }
        }
        #endregion

        /// <summary>
        /// Starts on the Invited filter with every cursor null and five empty collections, so the
        /// first load requests page one of the invited edge.
        /// </summary>
        public EventInviteesVm()
        {
            SelectedRsvpFilter = RsvpType.Invited; // We view the invited list by default

            // Seeding all five keys lets NextPageKey[filter] return null instead of throwing
            // KeyNotFoundException for any filter.
            NextPageKey = new Dictionary<RsvpType, string>
            {
                { RsvpType.Attending, null},
                { RsvpType.Declined, null},
                { RsvpType.Invited, null},
                { RsvpType.Maybe, null},
                { RsvpType.NoReply, null}
            };

            invitees = new ObservableCollection<User>();

            Attending = new ObservableCollection<User>();
            Maybe = new ObservableCollection<User>();
            Declined = new ObservableCollection<User>();
            NoReply = new ObservableCollection<User>();
        }

        /// <summary>
        /// Runs the whole load. It may restore the cached lists, decides whether a network fetch is
        /// needed, loads the summary once, and fetches and appends one page for the captured
        /// filter. It then updates the cache and refreshes the event details by FQL. IsLoading is
        /// set true before fetching and cleared only inside the FQL callback.
        /// </summary>
        public async Task LoadAsync(bool isRefresh)
        {
            string key = "Event_" + EventId;
            object cachedObject;
            // The lookup runs on every call, because hasCached also gates whether a fetch happens
            // below.
            var hasCached = Cache.Current.TryGet(key, out cachedObject);
            // Only a first load, before any Event is set, restores from the cache.
            if (newEvent == null)
            {
                if (hasCached && cachedObject != null)
                {
                    // The cached lists are copied into fresh collections. A list stored as null,
                    // as in the event-only entry written for large events, leaves that collection
                    // empty.
                    var cached = ((CachedEvent)cachedObject);
                    Event = cached.Event;
                    Attending = new ObservableCollection<User>();
                    if (cached.Attending != null)
                        cached.Attending.ForEach(o => Attending.Add(o));
                    Maybe = new ObservableCollection<User>();
                    if (cached.Maybe != null)
                        cached.Maybe.ForEach(o => Maybe.Add(o));
                    Declined = new ObservableCollection<User>();
                    if (cached.Declined != null)
                        cached.Declined.ForEach(o => Declined.Add(o));
                    NoReply = new ObservableCollection<User>();
                    if (cached.NoReply != null)
                        cached.NoReply.ForEach(o => NoReply.Add(o));

                    // First request lets do 10, we have TotalInvited already
                    if (Event.TotalInvited == 0 || Event.TotalInvited > 10)
                    {
                        // With no cursor for the current filter, the cached data cannot continue
                        // paging, so the load becomes a refresh from page one. For example,
                        // TotalInvited 40 skips this and shows the cached lists without fetching
                        // unless another flag forces a fetch, while 0 or 11 and above refetch.
                        if (NextPageKey[SelectedRsvpFilter] == null) // If there is no next page
                        {
                            // Then it is the first call and gets the second page, treat it as a refresh
                            IsPaginating = true;
                            isRefresh = true;
                        }
                    }
                }
            }
            // A fetch happens on an explicit refresh, a cache miss, a NextPage request or a filter
            // switch; otherwise the restored lists stand.
            if (isRefresh || !hasCached || IsMovingToNextPage || IsSwitchingFeedFilter)
            {
                // Captured before the awaits, so the cursor read and the cursor write both use the
                // filter selected when this load started.
                var nextPageSelectedFilter = SelectedRsvpFilter;
                IsLoading = true;
                // A refresh drops every cursor and collection, so pages are not appended onto
                // stale rows.
                if (isRefresh)
                {
                    // Clear the collections if we are starting a new fetch
                    foreach (var rsvpKey in NextPageKey.Keys.ToList())
                        NextPageKey[rsvpKey] = null;
                    // The field is replaced directly because Invitees has no setter; the other
                    // four collections go through setters that raise change notifications.
                    invitees = new ObservableCollection<User>();
                    Attending = new ObservableCollection<User>();
                    Maybe = new ObservableCollection<User>();
                    Declined = new ObservableCollection<User>();
                    NoReply = new ObservableCollection<User>();
                }
                Status = StringLibrary.MessageLoading;

                // Load Summary
                if (Summary == null)
                {
                    // The summary is fetched once per view model and reused across refreshes. The
                    // five count strings read it, so each is re-announced.
                    Summary = await EventDetailVm.LoadSummary(EventId);
                    RaisePropertyChanged(() => InvitesCount);
                    RaisePropertyChanged(() => AttendingCount);
                    RaisePropertyChanged(() => MaybeCount);
                    RaisePropertyChanged(() => DeclinedCount);
                    RaisePropertyChanged(() => NoReplyCount);
                }

                // Load Invitees
                var membersWrapper = await GetPageOfEventMembers(nextPageSelectedFilter);
                // The cursor is stored even when the page is empty, and this call also clears
                // IsMovingToNextPage.
                UpdateNextPagingKey(membersWrapper, nextPageSelectedFilter);
                // A null wrapper means GetPageOfEventMembers caught an error. In that case, and on
                // an empty page, no collection or cache entry changes.
                if (membersWrapper != null && membersWrapper.Members != null && membersWrapper.Members.Count > 0)
                {
                    UpdateCollectionForFilter(membersWrapper);

                    RaisePropertyChanged(() => Invitees);

                    // The current user's own row in this page, if present, supplies their RSVP
                    // status for the event.
                    var meGuest = membersWrapper.Members.FirstOrDefault(r => r.UserId == LoggedInUserId);
                    if (Event != null && meGuest != null)
                    {
                        Event.Rsvp = RsvpAdapterFromGraphApiResult(meGuest.RsvpStatus);
                    }

                    // Full lists are cached only when TotalInvited is 50 or fewer. Larger events
                    // cache the event alone with null lists, which the restore path above turns
                    // into empty collections.
                    if (Event != null && IsSmallEnoughDataToSensiblyCache())
                    {
                        var cached = new CachedEvent
                        {
                            Event = Event,
                            Attending = Attending.ToList(),
                            Maybe = maybe.ToList(),
                            Declined = declined.ToList(),
                            NoReply = noReply.ToList()
                        };
                        Cache.Current.Set("Event_" + EventId, cached);
                    }
                    else if (Event != null) // Just cache the event
                    {
                        var cached = new CachedEvent
                        {
                            Event = Event,
                            Attending = null,
                            Maybe = null,
                            Declined = null,
                            NoReply = null
                        };
                        Cache.Current.Set("Event_" + EventId, cached);
                    }
                }
                // Both flags are reset whether or not the page had members.
                IsPaginating = false;
                IsSwitchingFeedFilter = false;

                if (!IsMovingToNextPage)
                {
                    // Sent as an extra request parameter alongside the FQL multiquery.
                    var overrideParameter = new KeyValuePair<string, string>("migrations_override", "{\"events_timezone\":true}");
                    // Results arrive in a callback, and IsLoading is cleared there on both success
                    // and failure.
                    FacebookData.Current.Multiquery(FqlQueries.GetEvent(EventId), (results, error) =>
                    {
                        IsLoading = false;
                        if (error == null)
                        {
                            try
                            {
                                // The multiquery result holds the event list first and the host
                                // user list second. Any cast or index failure is caught below and
                                // reported as a failed load.
                                var events = (List<Event>)results[0];
                                var users = (List<User>)results[1];
                                var ev = events[0];
                                // A non-empty user result marks the host as a user and takes its
                                // thumbnail; otherwise the host is treated as a page.
                                if (users.Any())
                                {
                                    ev.HostType = EventHostType.User;
                                    ev.HostImage = users[0].UserThumbnailUri;
                                }
                                else
                                {
                                    ev.HostType = EventHostType.Page;
                                }
                                Status = string.Empty;
                                Event = ev;
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex.ToString());
                                SetStatusDataLoadFailed();
                            }
                        }
                        else
                        {
                            Log.Write(error.ToString());
                            SetStatusDataLoadFailed();
                        }
                    }
                    , new List<KeyValuePair<string, string>> { overrideParameter }
                    );
                }
            }
        }
        /// <summary>
        /// Starts LoadAsync without awaiting it, so callers such as NextPage and OnRsvpCompleted
        /// return before any data arrives.
        /// </summary>
        public override void Load( bool isRefresh )
        {
            LoadAsync( isRefresh );
        }

        public override void UnwireEventHandlers()
        {
        }

        #region Helper methods

        /// <summary>
        /// Posts to the event's attending edge and hands the response to OnRsvpCompleted. Event
        /// must already be set, since its EventId forms the path.
        /// </summary>
        public void RsvpAttending(Action<bool, bool> onComplete)
        {
            FacebookData.Current.Post<BooleanResponse>(newEvent.EventId + "/attending",
                (r, e, h) => OnRsvpCompleted(r, e, h, onComplete));
        }

        /// <summary>
        /// Same flow as RsvpAttending, against the maybe edge.
        /// </summary>
        public void RsvpMaybe(Action<bool, bool> onComplete)
        {
            FacebookData.Current.Post<BooleanResponse>(newEvent.EventId + "/maybe",
                (r, e, h) => OnRsvpCompleted(r, e, h, onComplete));
        }

        /// <summary>
        /// Same flow as RsvpAttending, against the declined edge.
        /// </summary>
        public void RsvpDeclined(Action<bool, bool> onComplete)
        {
            FacebookData.Current.Post<BooleanResponse>(newEvent.EventId + "/declined",
                (r, e, h) => OnRsvpCompleted(r, e, h, onComplete));
        }

        /// <summary>
        /// Does nothing when the current filter has no cursor or its loaded count has reached the
        /// summary count. Otherwise it flags a page step, so LoadAsync fetches even with cached
        /// data.
        /// </summary>
        public void NextPage()
        {
            if (WeHaveMoreDataForThisFilter())
            {
                IsMovingToNextPage = true;
                IsPaginating = true;
                Load(false);
            }
        }

        /// <summary>
        /// Each Load* method switches the filter and sets IsSwitchingFeedFilter, so LoadAsync
        /// fetches. The filter's stored cursor is kept, so returning to a filter requests the page
        /// after its last one.
        /// </summary>
        public void LoadInvitees()
        {
            SelectedRsvpFilter = RsvpType.Invited;
            IsSwitchingFeedFilter = true;
            Load(false);
        }

        public void LoadAttending()
        {
            SelectedRsvpFilter = RsvpType.Attending;
            IsSwitchingFeedFilter = true;
            Load(false);
        }

        public void LoadMaybe()
        {
            SelectedRsvpFilter = RsvpType.Maybe;
            IsSwitchingFeedFilter = true;
            Load(false);
        }

        public void LoadDeclined()
        {
            SelectedRsvpFilter = RsvpType.Declined;
            IsSwitchingFeedFilter = true;
            Load(false);
        }

        public void LoadNoReply()
        {
            SelectedRsvpFilter = RsvpType.NoReply;
            IsSwitchingFeedFilter = true;
            Load(false);
        }

        /// <summary>
        /// Bridges the callback-style GraphGet to a task through a TaskCompletionSource. It
        /// requests up to 50 members with name, rsvp_status and picture, adding the stored after
        /// cursor when one exists. The edge comes from the current SelectedRsvpFilter and the
        /// cursor from the passed filter. Any exception is logged and returned as null, which
        /// LoadAsync treats as no data.
        /// </summary>
        private async Task<GraphApiEventMembersWrapper> GetPageOfEventMembers(RsvpType selectedRsvpFilter)
        {
            try
            {
                var membersWrapper = new TaskCompletionSource<GraphApiEventMembersWrapper>();
                if (NextPageKey[selectedRsvpFilter] == null) // !Paging
                {
                    FacebookData.Current.GraphGet<GraphApiEventMembersWrapper>(string.Format("/{0}/{1}?fields=name,rsvp_status,picture&limit=50", EventId, EdgeAdapterFromRsvp() ), membersWrapper);
                }
                else // Paging
                {
                    FacebookData.Current.GraphGet<GraphApiEventMembersWrapper>(string.Format("/{0}/{1}?fields=name,rsvp_status,picture&after={2}&limit=50", EventId, EdgeAdapterFromRsvp(), NextPageKey[selectedRsvpFilter]), membersWrapper);
                }
                return await membersWrapper.Task;
            }
            catch (Exception ex)
            {
                Log.Write("Problem getting event members " + ex.ToString());
                return null;
            }
        }

        private bool IsSmallEnoughDataToSensiblyCache()
        {
            // Threshold for caching member lists: TotalInvited 50 caches them, 51 caches the event
            // only.
            return Event.TotalInvited <= 50; // If there are more than 50
        }

        /// <summary>
        /// Maintains UI collections
        /// </summary>
        private void UpdateCollectionForFilter(GraphApiEventMembersWrapper membersWrapper)
        {
            // Appends the page to the collection for SelectedRsvpFilter and re-announces that
            // collection with its count. The Invited case announces only InvitesCount, because
            // LoadAsync raises Invitees afterwards.
            try
            {
                // Convert the Graph API Object to a User object. :(
                switch (SelectedRsvpFilter)
                {
                    case RsvpType.Attending:
                        AddUserToFilterCollection(membersWrapper, Attending);
                        RaisePropertyChanged(() => Attending);
                        RaisePropertyChanged(() => AttendingCount);
                        break;
                    case RsvpType.Declined:
                        AddUserToFilterCollection(membersWrapper, Declined);
                        RaisePropertyChanged(() => Declined);
                        RaisePropertyChanged(() => DeclinedCount);
                        break;
                    case RsvpType.Invited:
                        AddUserToFilterCollection(membersWrapper, invitees);
                        RaisePropertyChanged(() => InvitesCount);
                        break;
                    case RsvpType.Maybe:
                        AddUserToFilterCollection(membersWrapper, Maybe);
                        RaisePropertyChanged(() => Maybe);
                        RaisePropertyChanged(() => MaybeCount);
                        break;
                    case RsvpType.NoReply:
                        AddUserToFilterCollection(membersWrapper, NoReply);
                        RaisePropertyChanged(() => NoReply);
                        RaisePropertyChanged(() => NoReplyCount);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Problem updating filter collection " + ex.ToString());
            }
        }

        /// <summary>
        /// Converts each Graph API member into a User with name, id and picture URL. A member whose
        /// conversion throws, for example on a null PictureWrapper, is skipped, and the rest are
        /// still added.
        /// </summary>
        private void AddUserToFilterCollection(GraphApiEventMembersWrapper membersWrapper, ObservableCollection<User> filterCollection)
        {
            foreach (var membersWrapperMember in membersWrapper.Members)
            {
                try
                {
                    filterCollection.Add(new User
                    {
                        Name = membersWrapperMember.Name,
                        PictureSquare = membersWrapperMember.PictureWrapper.Picture.Location,
                        UserId = membersWrapperMember.UserId,
                    });
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Stores the response's after cursor for the given filter. A response without a paging
        /// cursor leaves the stored cursor as it was. IsMovingToNextPage is cleared in both
        /// branches.
        /// </summary>
        private void UpdateNextPagingKey(GraphApiEventMembersWrapper membersWrapper, RsvpType selectedRsvpFilter)
        {
            if (membersWrapper != null && membersWrapper.Paging != null && membersWrapper.Paging.GraphApiCursor != null)
            {
                NextPageKey[selectedRsvpFilter] = membersWrapper.Paging.GraphApiCursor.After;
                IsMovingToNextPage = false;
            }
            else // Nothing to page
            {
                IsMovingToNextPage = false;
            }
        }

        /// <summary>
        /// Maps the selected filter to the edge name in the request path. An unmapped value throws
        /// InvalidCastException, which GetPageOfEventMembers catches and turns into a null page.
        /// </summary>
        private string EdgeAdapterFromRsvp()
        {
            switch (SelectedRsvpFilter)
            {
                case RsvpType.Attending:
                    return "attending";
                case RsvpType.Declined:
                    return "declined";
                case RsvpType.Invited:
                    return "invited";
                case RsvpType.Maybe:
                    return "maybe";
                case RsvpType.NoReply:
                    return "noreply";
                default:
                    throw new InvalidCastException("Cannot convert rsvp type " + SelectedRsvpFilter.ToString());
            }
        }

        /// <summary>
        /// Maps a member's rsvp_status onto RsvpType, ignoring case. "unsure" becomes Maybe,
        /// "not_replied" becomes NoReply, and any unlisted value falls back to Invited.
        /// </summary>
        private RsvpType RsvpAdapterFromGraphApiResult(string rsvpResult)
        {
            switch (rsvpResult.ToLower())
            {
                case "attending":
                    return RsvpType.Attending;
                case "declined":
                    return RsvpType.Declined;
                case "unsure":
                    return RsvpType.Maybe;
                case "not_replied":
                    return RsvpType.NoReply;
                default:
                    return RsvpType.Invited;
            }
        }

        /// <summary>
        /// Clears the loading message and flags the failure through DataLoadFailed.
        /// </summary>
        private void SetStatusDataLoadFailed()
        {
            Status = string.Empty;
            this.DataLoadFailed = true;
        }

        /// <summary>
        /// Success needs both a null error and a true Result. On success the view model reloads
        /// from scratch and onComplete receives true. Every outcome reaches onComplete through the
        /// dispatcher with handledError passed along, so callers get UI-thread callbacks.
        /// </summary>
        private void OnRsvpCompleted(BooleanResponse response, Exception error, bool handledError,
            Action<bool, bool> onComplete)
        {
            if ((error == null) && (response.Result))
            {
                try
                {
                    Load(true);
                    if (onComplete != null)
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete != null)
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
            else
            {
                if (error != null)
                    Log.Write(error.ToString());
                if (onComplete != null)
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }

        /// <summary>
        /// More data to page for this filter
        /// </summary>
        private bool WeHaveMoreDataForThisFilter()
        {
            // With no cursor there is no next page to request.
            var currentKeyForSelectedFilter = NextPageKey[SelectedRsvpFilter];
            if (currentKeyForSelectedFilter == null)
                return false;

            // If we don't know summary then assume we have more to give
            if (Summary == null)
                return true;

            // Otherwise more pages exist while the summary count exceeds what is loaded. For
            // example, Summary.AttendingCount 120 with 100 rows loaded returns true, and with 120
            // loaded returns false.
            var hasMore = true;
            switch (SelectedRsvpFilter)
            {
                case RsvpType.Attending:
                    hasMore = Summary.AttendingCount > Attending.Count;
                    break;
                case RsvpType.Declined:
                    hasMore = Summary.DeclinedCount > Declined.Count;
                    break;
                case RsvpType.Invited:
                    hasMore = Summary.Total > Invitees.Count;
                    break;
                case RsvpType.Maybe:
                    hasMore = Summary.MayBeCount > Maybe.Count;
                    break;
                case RsvpType.NoReply:
                    hasMore = Summary.NoReplyCount > NoReply.Count;
                    break;
                default:
                    hasMore = true; // I don't know
                    break;
            }
            return hasMore;
        }
        #endregion
    }
}
