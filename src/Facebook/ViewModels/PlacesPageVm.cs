/*
 * Loads friends' checkins with a single multiquery and joins the four returned lists into
 * filled-out Checkin objects. It then splits them by distance from the current location into
 * nearby (up to 3000) and elsewhere lists, and exposes all three lists for binding. Load first
 * looks in the shared cache under "FriendCheckins": a hit reuses the stored lists, while a refresh
 * or a miss clears the lists, shows a loading message on every tab and queries. Each list setter
 * picks its own status message, and each status setter also raises its Visibility companion, so
 * one list assignment updates both.
 */
using Facebook.Api;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;

namespace Facebook.ViewModels
{
    public class PlacesPageVm : LoadableViewModel
    {
        private List<Checkin> allCheckins;
        private List<Checkin> elsewhereCheckins;
        private bool hereNowEnabled;
        private string loadingStatusAll;
        /// <summary>
        /// Backs LoadingStatusElsewhere and its visibility, despite the field's name.
        /// </summary>
        private string loadingStatusEveryone;
        private string loadingStatusNearby;
        private List<Checkin> nearbyCheckins;
        private bool taggingOptInEnabled;

        public List<Checkin> AllCheckins
        {
            get
            {
                return this.allCheckins;
            }
            set
            {
                // Only a new reference passes this check, so assigning a fresh empty list still
                // raises the change and recomputes the status.
                if (value != this.allCheckins)
                {
                    this.allCheckins = value;
                    // A null list leaves the status untouched; an empty list shows the no-checkins
                    // message, and a non-empty one clears the status, which collapses it.
                    if (this.allCheckins != null)
                        this.LoadingStatusAll = this.allCheckins.Count > 0 ? string.Empty : StringLibrary.MessageNoCheckins;
                    this.RaisePropertyChanged(() => this.AllCheckins);
                }
            }
        }

        public List<Checkin> ElsewhereCheckins
        {
            get
            {
                return this.elsewhereCheckins;
            }
            set
            {
                if (value != this.elsewhereCheckins)
                {
                    this.elsewhereCheckins = value;
                    if (this.elsewhereCheckins != null)
                        this.LoadingStatusElsewhere = this.elsewhereCheckins.Count > 0 ? string.Empty : !LocationService.Current.SensorsEnabled ? StringLibrary.MessageGpsDisabled : LocationService.Current.HasLocation ? StringLibrary.MessageNoCheckins : StringLibrary.MessageNoGpsSignal;
                    this.RaisePropertyChanged(() => this.ElsewhereCheckins);
                }
            }
        }

        public bool HereNowEnabled
        {
            get
            {
                return this.hereNowEnabled;
            }
            set
            {
                if (value != this.hereNowEnabled)
                {
                    this.hereNowEnabled = value;
                    this.RaisePropertyChanged(() => this.HereNowEnabled);
                }
            }
        }

        public string LoadingStatusAll
        {
            get
            {
                return this.loadingStatusAll;
            }
            set
            {
                // There is no equality check here, so every assignment raises both the text change
                // and the derived visibility change.
                this.loadingStatusAll = value;
                this.RaisePropertyChanged(() => this.LoadingStatusAll);
                this.RaisePropertyChanged(() => this.LoadingStatusAllVisibility);
            }
        }

        public Visibility LoadingStatusAllVisibility
        {
            get
            {
                // Null and empty both collapse the status, so string.Empty is how the list setters
                // hide it.
                return !string.IsNullOrEmpty(this.loadingStatusAll) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string LoadingStatusElsewhere
        {
            get
            {
                return this.loadingStatusEveryone;
            }
            set
            {
                this.loadingStatusEveryone = value;
                this.RaisePropertyChanged(() => this.LoadingStatusElsewhere);
                this.RaisePropertyChanged(() => this.LoadingStatusElsewhereVisibility);
            }
        }

        public Visibility LoadingStatusElsewhereVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(this.loadingStatusEveryone) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string LoadingStatusNearby
        {
            get
            {
                return this.loadingStatusNearby;
            }
            set
            {
                this.loadingStatusNearby = value;
                this.RaisePropertyChanged(() => this.LoadingStatusNearby);
                this.RaisePropertyChanged(() => this.LoadingStatusNearbyVisibility);
            }
        }

        public Visibility LoadingStatusNearbyVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(this.loadingStatusNearby) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public List<Checkin> NearbyCheckins
        {
            get
            {
                return this.nearbyCheckins;
            }
            set
            {
                if (value != this.nearbyCheckins)
                {
                    this.nearbyCheckins = value;
                    if (this.nearbyCheckins != null)
                        this.LoadingStatusNearby = this.nearbyCheckins.Count > 0 ? string.Empty : !LocationService.Current.SensorsEnabled ? StringLibrary.MessageGpsDisabled : LocationService.Current.HasLocation ? StringLibrary.MessageNoNearbyFriends : StringLibrary.MessageNoGpsSignal;
                    this.RaisePropertyChanged(() => this.NearbyCheckins);
                }
            }
        }

        public bool TaggingOptInEnabled
        {
            get
            {
                return this.taggingOptInEnabled;
            }
            set
            {
                if (value != this.taggingOptInEnabled)
                {
                    this.taggingOptInEnabled = value;
                    this.RaisePropertyChanged(() => this.TaggingOptInEnabled);
                }
            }
        }

        public override void Load(bool isRefresh)
        {
            // A Load call that arrives while a query is pending does nothing, even when it asks
            // for a refresh.
            if (this.IsLoading)
                return;

            object cachedCheckins;
            var cacheAvailable = Cache.Current.TryGet("FriendCheckins", out cachedCheckins);
            // The cache is only read when this is not a refresh; a refresh always queries and then
            // overwrites the cache entry.
            if (isRefresh || !cacheAvailable)
            {
                // These run before SetLoadingStatus because the empty lists make the setters write
                // their "no checkins" or GPS messages. The loading message must then overwrite
                // those, so reversing the order would show "no checkins" during the query.
                this.AllCheckins = new List<Checkin>();
                this.NearbyCheckins = new List<Checkin>();
                this.ElsewhereCheckins = new List<Checkin>();

                this.SetLoadingStatus(StringLibrary.MessageLoading);
                this.IsLoading = true;

                FacebookData.Current.Multiquery(FqlQueries.GetFriendCheckins(), (results, error) =>
                {
                    // Cleared before the error check so that a failed query also allows the next
                    // Load.
                    this.IsLoading = false;
                    if (error != null)
                    {
                        Log.Write(error.ToString());
                        this.SetLoadingStatus(StringLibrary.MessageLoadFailed);
                    }
                    else
                    {
                        try
                        {
                            // Exceptions from the casts in JoinResults or from the distance checks
                            // are caught below and reported as a failed load.
                            var joinedResults = JoinResults(results);

                            // Without a location both split lists are empty, so their setters show
                            // a GPS message while AllCheckins still fills. A checkin exactly 3000
                            // away counts as nearby, because the two filters use <= and >.
                            var cachedFriendCheckins = new CachedFriendCheckins
                            {
                                AllCheckins = joinedResults,
                                NearbyCheckins =
                                    LocationService.Current.HasLocation
                                        ? joinedResults.Where(c =>
                                            GetDistanceFromCheckin(LocationService.Current.Location, c) <= 3000)
                                            .ToList()
                                        : new List<Checkin>(),
                                ElsewhereCheckins =
                                    LocationService.Current.HasLocation
                                        ? joinedResults.Where(c =>
                                            GetDistanceFromCheckin(LocationService.Current.Location, c) > 3000)
                                            .ToList()
                                        : new List<Checkin>()
                            };

                            // The split is stored as computed now, so later non-refresh loads
                            // reuse it even if the location has changed since.
                            Cache.Current.Set("FriendCheckins", cachedFriendCheckins);

                            this.AllCheckins = cachedFriendCheckins.AllCheckins;
                            this.NearbyCheckins = cachedFriendCheckins.NearbyCheckins;
                            this.ElsewhereCheckins = cachedFriendCheckins.ElsewhereCheckins;
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex.ToString());
                            this.SetLoadingStatus(StringLibrary.MessageLoadFailed);
                        }
                    }
                });
            }
            else
            {
                // The cast assumes that whatever sits under "FriendCheckins" is a
                // CachedFriendCheckins, as the query path stores it.
                var cachedFriendCheckins = (CachedFriendCheckins)cachedCheckins;
                this.AllCheckins = cachedFriendCheckins.AllCheckins;
                this.NearbyCheckins = cachedFriendCheckins.NearbyCheckins;
                this.ElsewhereCheckins = cachedFriendCheckins.ElsewhereCheckins;
            }
        }

        /// <summary>
        /// Nothing is subscribed in this class, so there is nothing to detach.
        /// </summary>
        public override void UnwireEventHandlers()
        {
            // no events to unwire
        }

        // fill out checkin info from joined querie results
        private static Checkin FillOutCheckin(Checkin checkin, User actor, User place)
        {
            // Each joined row gets its own copy, since the same source checkin can appear in
            // several rows with different actors.
            var newCheckin = checkin.Clone();

            // Actor and place may be null when the join found no match, and then those fields keep
            // the cloned checkin's values.
            if (actor != null)
            {
                newCheckin.ActorId = actor.UserId;
                newCheckin.ActorName = actor.Name;
                newCheckin.ActorThumbnail = actor.UserThumbnailUri;
            }

            if (place != null)
            {
                newCheckin.PlaceName = place.Name;
            }

            return newCheckin;
        }

        private static double GetDistanceFromCheckin(GeoCoordinate currentPosition, Checkin checkin)
        {
            // Measures from the supplied position to the checkin's own coordinates; Load compares
            // the result against 3000.
            return currentPosition.GetDistance(checkin.Coordinates.Latitude, checkin.Coordinates.Longitude);
        }

        // join query results together
        private static List<Checkin> JoinResults(List<object> results)
        {
            // The indexes rely on the multiquery returning its lists in this order; places come
            // back as User objects.
            var checkinActivity = (List<CheckinActivity>)results[0];
            var checkins = (List<Checkin>)results[1];
            var actors = (List<User>)results[2];
            var places = (List<User>)results[3];

            // Each checkin is paired with its activity rows on Id = CheckinId, each row with the
            // actor whose UserId equals its ActorId, and the checkin's PageId with a place's
            // UserId. One Checkin comes out per combination, so a checkin with two activity rows,
            // each with a matching actor, and one place gives two entries. A missing actor or
            // place passes null to FillOutCheckin.
            return checkins
                .GroupJoin(checkinActivity, c => c.Id, a => a.CheckinId, (c, joinedActivity) => new { c, joinedActivity })
                .SelectMany(a => a.joinedActivity.DefaultIfEmpty(), (a, ja) => new { a, ja })
                .GroupJoin(actors, a => a.ja.ActorId, an => an.UserId, (a, joinedActors) => new { a, joinedActors })
                .GroupJoin(places, a => a.a.a.c.PageId, p => p.UserId, (a, joinedPlaces) => new { a, joinedPlaces })
                .SelectMany(a => a.a.joinedActors.DefaultIfEmpty(), (a, joinedActor) => new { a, joinedActor })
                .SelectMany(a => a.a.joinedPlaces.DefaultIfEmpty(), (a, joinedPlace) => FillOutCheckin(a.a.a.a.a.c, a.joinedActor, joinedPlace))
                .ToList();
        }

        /// <summary>
        /// Used for the loading and failure messages, putting the same text on all three tabs at
        /// once.
        /// </summary>
        private void SetLoadingStatus(string loadingStatus)
        {
            this.LoadingStatusAll = loadingStatus;
            this.LoadingStatusNearby = loadingStatus;
            this.LoadingStatusElsewhere = loadingStatus;
        }
    }
}
