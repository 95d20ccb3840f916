/*
 * Fills a person's profile page from two sources: a per-user cached snapshot and a set of parallel
 * web requests. LoadAsync first publishes whatever the in-memory cache holds, falling back to a
 * persisted copy for the logged-in user's own profile, and then starts the web requests when
 * nothing usable was cached, the copy is stale or a refresh was asked for. Each request sets its
 * own loading flag, clears it in its callback and calls SetLoadingStatus, which ORs all flags with
 * the timeline feed's IsLoading. Every successful callback writes a fresh snapshot through
 * UpdateCache. Friend, poke and delete actions report back through an onComplete(success,
 * errorHandled) callback run on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Facebook.Api;
using Facebook.Common;
using static Facebook.Common.Constants;
using Facebook.Common.Helpers;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Microsoft.Phone.Shell;
using GraphApiFriends = Facebook.Models.GraphApiFriends;

namespace Facebook.ViewModels
{
    public class ProfileVm : LoadableViewModel
    {
        /// <summary>
        /// Set by LoadAsync to "Profile_" plus UserId; UpdateCache builds the same key on its
        /// own, so the two formats must stay identical.
        /// </summary>
        private string cacheKey;
        private bool canPost;
        private ContactInfo contactInfo;
        /// <summary>
        /// The thumbnail lists for friends, likes and photos are replaced with empty lists at the
        /// start of each LoadAsync, before the cache or the web fill them.
        /// </summary>
        private List<GraphApiFriend> friendsThumbnailUri;
        private FriendsVm friendsVm;
        /// <summary>
        /// One flag per parallel request: each is set to true just before its request is sent and
        /// cleared first thing in its callback, and SetLoadingStatus combines them.
        /// </summary>
        private bool isContactInfoLoading;
        private bool isFriendsInfoLoading;
        private bool isProfileLoading;
        private bool isProfilePictureAlbumLoading;
        private StatusMessage latestStatus;
        private List<Page> likesThumbnailUri;
        private PageListVm pagesViewModel;
        private List<Photo> photosThumbnailUri;
        private List<User> subscribersThumbnailUri;
        private List<User> subscriptionsThumbnailUri;
        private SubscriptionsVm subscriptionsVm;
        private User user;
        private UserPhotosVm userPhotosVm;

		/// <summary>
		/// Created lazily by the FeedVm getter; SetLoadingStatus and LoadTimelineIfExpired read
		/// this field directly so that they never create the feed themselves.
		/// </summary>
		private TimelineFeedVm feedVm;

        ~ProfileVm()
        {
        }

        /// <summary>
        /// Starts as AlreadyFriends, so CanSendOrAcceptFriendRequest and CanIgnoreFriendRequest are
        /// false and the label is empty until a load sets the real status.
        /// </summary>
        private FriendStatus friendStatus = FriendStatus.AlreadyFriends;

        public ProfileVm()
        {

        }

        /// <summary>
        /// Gives the text for the single friend action: "add" for AreNotFriends, "accept" for
        /// CanConfirmFriendsRequest, and empty in the cases where CanSendOrAcceptFriendRequest is
        /// false.
        /// </summary>
        public string AcceptRequestLabel
        {
            get
            {
                switch (FriendStatus)
                {
                    case FriendStatus.AreNotFriends:
                        return StringLibrary.ButtonTextAddFriend;

                    case FriendStatus.CanConfirmFriendsRequest:
                        return StringLibrary.ButtonTextAcceptFriendRequest;

                    case FriendStatus.AwaitingConfirmationFromFriend:
                    case FriendStatus.AlreadyFriends:
                        return string.Empty;

                    default:
                        break;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True only on another user's profile when that user has sent a request that can still be
        /// confirmed; IgnoreFriendRequest checks the same two conditions.
        /// </summary>
        public bool CanIgnoreFriendRequest
        {
            get
            {
                return UserId != LoggedInUserId && FriendStatus == FriendStatus.CanConfirmFriendsRequest;
            }
        }

        public bool CanPost
        {
            get
            {
                return canPost;
            }
            set
            {
                if (canPost != value)
                {
                    canPost = value;
                }
                // The notification is raised even when the value is unchanged, so every load
                // refreshes the bindings.
                RaisePropertyChanged(() => CanPost);
            }
        }

        /// <summary>
        /// On another user's profile this is true only for AreNotFriends and
        /// CanConfirmFriendsRequest; SendOrAcceptFriendRequest uses that same status to choose
        /// between add and confirm.
        /// </summary>
        public bool CanSendOrAcceptFriendRequest
        {
            get
            {
                return UserId != LoggedInUserId && FriendStatus != FriendStatus.AwaitingConfirmationFromFriend && FriendStatus != FriendStatus.AlreadyFriends;
            }
        }

        public ContactInfo ContactInfo
        {
            get
            {
                return contactInfo;
            }
            set
            {
                contactInfo = value;
                RaisePropertyChanged(() => ContactInfo);
            }
        }

        /// <summary>
        /// Reading this creates the timeline feed view model if it does not exist yet.
        /// </summary>
        public GroupedFeed Feed
        {
            get
            {
                return FeedVm.Feed;
            }
        }

        public string ProfilePictureAlbumId { get; internal set; }

        public int NewStoriesCount
        {
            get
            {
                return this.FeedVm.NewStoriesCount;
            }
        }

		/// <summary>
		/// The feed is bound to UserId at the moment it is first read, so UserId must be set before
		/// that. Later changes to UserId are not passed on to an existing feed.
		/// </summary>
		public TimelineFeedVm FeedVm
		{
			get
			{
				if(feedVm == null)
				{
					feedVm = new TimelineFeedVm()
					{
						FeedSourceId = this.UserId, 
						FeedType = FeedType.Timeline
					};
                    // The subscription forwards the feed's change notifications through
                    // FeedVm_PropertyChanged for as long as this view model holds the feed.
                    this.feedVm.PropertyChanged += this.FeedVm_PropertyChanged;
				}
				return feedVm;
			}
		}

        /// <summary>
        /// NewStoriesCount and Feed are re-raised under the same names because this class has
        /// wrapper properties with those names. A change in the feed's IsLoading is folded into the
        /// combined loading flag.
        /// </summary>
        void FeedVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NewStoriesCount":
                case "Feed":
                    this.RaisePropertyChanged(e.PropertyName);
                    break;
                case "IsLoading":
                    SetLoadingStatus();
                    break;
            }
        }

        public FriendStatus FriendStatus
        {
            get
            {
                return friendStatus;
            }
            set
            {
                // The properties that derive from the status are raised together with it, so the
                // button states and label follow every status change.
                friendStatus = value;
                RaisePropertyChanged(() => FriendStatus);
                RaisePropertyChanged(() => CanSendOrAcceptFriendRequest);
                RaisePropertyChanged(() => CanIgnoreFriendRequest);
                RaisePropertyChanged(() => AcceptRequestLabel);
            }
        }

        public GraphApiFriends Friends
        {
            get
            {
                return FriendsViewModel.Friends;
            }
        }

        public List<GraphApiFriend> FriendsThumbnailUri
        {
            get
            {
                return friendsThumbnailUri;
            }
            set
            {
                friendsThumbnailUri = value;
                RaisePropertyChanged(() => FriendsThumbnailUri);
            }
        }

        public FriendsVm FriendsViewModel
        {
            get
            {
                // Created on first access with the current UserId; later changes to UserId do not
                // reach an existing child view model. PagesViewModel, SubscriptionsViewModel and
                // UserPhotosViewModel follow the same pattern.
                return friendsVm ?? (friendsVm = new FriendsVm
                {
                    UserId = UserId
                });
            }
        }

        /// <summary>
        /// Returns a single space when at least one about or contact section has data, and null
        /// when User is missing or every section is empty; callers only tell null apart from
        /// non-null. Example: a User whose only filled field is Music gives " ".
        /// </summary>
        public string InfoVisibility
        {
            get
            {
                if (User == null)
                {
                    return null;
                }
                if (User.BasicInfoVisibility != null || User.About != null || (ContactInfo != null && ContactInfo.ContactVisibility != null) || User.Quotes != null || !string.IsNullOrEmpty(User.Interests) || !string.IsNullOrEmpty(User.Activities) || !string.IsNullOrEmpty(User.Books) || !string.IsNullOrEmpty(User.Music) || !string.IsNullOrEmpty(User.Movies) || !string.IsNullOrEmpty(User.Tv))
                {
                    return " ";
                }
                return null;
            }
        }

        public StatusMessage LatestStatus
        {
            get
            {
                return latestStatus;
            }
            set
            {
                latestStatus = value;
                RaisePropertyChanged(() => LatestStatus);
            }
        }

        public List<Page> LikesThumbnailUri
        {
            get
            {
                return likesThumbnailUri;
            }
            set
            {
                likesThumbnailUri = value;
                RaisePropertyChanged(() => LikesThumbnailUri);
            }
        }

        public List<Page> Pages
        {
            get
            {
                return PagesViewModel.Pages;
            }
        }

        public PageListVm PagesViewModel
        {
            get
            {
                return pagesViewModel ?? (pagesViewModel = new PageListVm
                {
                    UserId = UserId
                });
            }
        }

        public List<Photo> PhotosThumbnailUri
        {
            get
            {
                return photosThumbnailUri;
            }
            set
            {
                photosThumbnailUri = value;
                RaisePropertyChanged(() => PhotosThumbnailUri);
            }
        }

        public List<User> SubscribersThumbnailUri
        {
            get
            {
                return subscribersThumbnailUri;
            }
            set
            {
                subscribersThumbnailUri = value;
                RaisePropertyChanged(() => SubscribersThumbnailUri);
            }
        }

        public List<User> Subscriptions
        {
            get
            {
                return SubscriptionsViewModel.Subscriptions;
            }
        }

        public List<User> SubscriptionsThumbnailUri
        {
            get
            {
                return subscriptionsThumbnailUri;
            }
            set
            {
                subscriptionsThumbnailUri = value;
                RaisePropertyChanged(() => SubscriptionsThumbnailUri);
            }
        }

        public SubscriptionsVm SubscriptionsViewModel
        {
            get
            {
                return subscriptionsVm ?? (subscriptionsVm = new SubscriptionsVm
                {
                    UserId = UserId
                });
            }
        }

        public User User
        {
            get
            {
                // On the logged-in user's own profile, CurrentUser stands in before any load, and
                // it is kept in the field from then on.
                if (user == null && UserId == LoggedInUserId)
                {
                    user = CurrentUser;
                }
                return user;
            }
            set
            {
                user = value;
                if (user != null)
                {
                    // A non-null user clears the base Status text; assigning null leaves Status as
                    // it is.
                    Status = string.Empty;
                }
                RaisePropertyChanged(() => User);
            }
        }

        public string UserId { get; set; }

        public UserPhotosVm UserPhotosViewModel
        {
            get
            {
                return userPhotosVm ?? (userPhotosVm = new UserPhotosVm
                {
                    UserId = UserId
                });
            }
        }

        /// <summary>
        /// The post is deleted by its id; a null response counts as a false result, so
        /// OnDeleteComplete reports failure.
        /// </summary>
        public void DeletePost(string postId, Action<bool, bool> onComplete)
        {
            FacebookData.Current.Delete<BooleanResponse>(postId, delegate(BooleanResponse r, Exception e, bool h)
			{
				OnDeleteComplete(((r == null) ? false : r.Result), postId, e, h, onComplete);
			}
			);
        }

        public void IgnoreFriendRequest(Action<bool, bool> onComplete)
        {
            // The same guard as CanIgnoreFriendRequest: this does nothing on the user's own
            // profile or when there is no pending request to answer.
            if (UserId == LoggedInUserId || FriendStatus != FriendStatus.CanConfirmFriendsRequest)
            {
                return;
            }
            // The status changes before the request is sent, so the buttons update at once.
            FriendStatus = FriendStatus.AreNotFriends;
            // Ignoring uses the same endpoint as accepting, with confirm set to "0" instead of
            // "1".
            FacebookData.Current.Post<BooleanResponse>("friends.confirm", new Dictionary<string, string>
		    {
		      { "uid", UserId },
		      { "confirm", "0" }
		    }, (response, error, handled) => OnFriendConfirmedOrIgnored(false, response, error, handled, onComplete));
        }

        public override void Load(bool isRefresh)
        {
            // LoadAsync is started without being awaited, so Load returns before the data arrives;
            // results come in through property change notifications and NotifyLoadComplete.
            LoadAsync(isRefresh);
        }

        public override void UnwireEventHandlers()
        {
            
        }

        /// <summary>
        /// Shows cached data at once, then refreshes it from the web when needed, and finally waits
        /// for the timeline feed to load.
        /// </summary>
        public async Task LoadAsync(bool isRefresh)
        {
            // IsLoading is the combined flag, so a call while any request or the feed is still
            // loading returns without doing anything.
            if (IsLoading)
            {
                return;
            }
            FriendsThumbnailUri = new List<GraphApiFriend>();
            LikesThumbnailUri = new List<Page>();
            PhotosThumbnailUri = new List<Photo>();
            cacheKey = string.Format("Profile_{0}", UserId);
            var expiration = DateTime.MinValue;
            CachedUserInfo cachedUserInfo;
            bool cachedUserInfoExpired;
            // On an in-memory miss, only the logged-in user's own profile is looked up in the
            // persisted cache.
            if (!Cache.Current.TryGet(cacheKey, out cachedUserInfo, out cachedUserInfoExpired))
            {
                if (UserId == LoggedInUserId && cacheKey.TryReadCache(LoggedInUserId, out cachedUserInfo, out expiration))
                {
                    // A persisted entry that is still fresh is copied into memory with its
                    // original expiration. A stale entry is still shown, but it is flagged as
                    // expired so that the web load runs.
                    if (expiration > DateTime.Now)
                    {
                        Cache.Current.Set(cacheKey, cachedUserInfo, expiration);
                    }
                    else
                    {
                        cachedUserInfoExpired = true;
                    }
                }
            }
            // An entry without a User is dropped, because the code below reads
            // cachedUserInfo.User.CanPost.
            if (!IsCachedInfoValid(cachedUserInfo))
            {
                cachedUserInfo = null;
            }
            if (cachedUserInfo != null)
            {
                User = cachedUserInfo.User;
                FriendsThumbnailUri = cachedUserInfo.FriendsThumbnailUris;
                LikesThumbnailUri = cachedUserInfo.LikesThumbnailUris;
                PhotosThumbnailUri = cachedUserInfo.PhotosThumbnailUris;
                SubscriptionsThumbnailUri = cachedUserInfo.SubscriptionsThumbnailUris;
                SubscribersThumbnailUri = cachedUserInfo.SubscribersThumbnailUris;
                ContactInfo = cachedUserInfo.ContactInfo;
                FriendStatus = cachedUserInfo.FriendStatus;
                LatestStatus = cachedUserInfo.LatestStatus;
                CanPost = cachedUserInfo.User.CanPost;
                ProfilePictureAlbumId = cachedUserInfo.ProfilePictureAlbumId;
                RaisePropertyChanged(() => User);
                NotifyLoadComplete(true);
            }
            // The web requests run when nothing usable was cached, on an explicit refresh, or when
            // the cached copy is stale. Cached values stay on screen until the callbacks replace
            // them.
            if (cachedUserInfo == null || isRefresh || cachedUserInfoExpired)
            {
                LoadFromWeb();
                isContactInfoLoading = true;
                FacebookData.Current.Get<List<ContactInfo>>("users.getContactInfo", new Dictionary<string, string>
                {
                    {
                        "uids",
                        UserId
                    }
                }, UpdateContactInfo);
                // Asks for up to four of the person's friends with their pictures, for the friends
                // strip.
                string relativePath = string.Format("{0}/friends?fields=picture&limit=4", UserId);
                isProfilePictureAlbumLoading = true;
                // Looks up the album of type "profile"; AlbumIdReturned keeps its id.
                FacebookData.Current.Query<List<Album>>(FqlQueries.GetAlbumByType(UserId, "profile"), AlbumIdReturned);
                isFriendsInfoLoading = true;
                FacebookData.Current.Get(relativePath, delegate(Facebook.Models.GraphApiFriends friends, Exception friendsError)
                    {
                        isFriendsInfoLoading = false;
                        SetLoadingStatus();
                        if (friendsError == null && friends != null && friends.Friends != null)
                        {
                            FriendsThumbnailUri = friends.Friends;
                            UpdateCache();
                            NotifyLoadComplete(true);
                        }
                        else
                        {
                            // When the friends request fails or returns no list, mutual friends
                            // are tried instead. isFriendsInfoLoading is already false during this
                            // second request, so IsLoading does not cover it.
                            relativePath = string.Format("{0}/mutualfriends?fields=id,name,picture", UserId);
                            FacebookData.Current.Get(relativePath, delegate(GraphApiFriends mutualFriends, Exception mutualFriendsError)
                            {
                                isFriendsInfoLoading = false;
                                SetLoadingStatus();
                                if (mutualFriendsError == null && mutualFriends != null && mutualFriends.Friends != null)
                                {
                                    FriendsThumbnailUri = mutualFriends.Friends;
                                    UpdateCache();
                                    NotifyLoadComplete(true);
                                }
                                else
                                {
                                    if (mutualFriendsError != null)
                                    {
                                        Log.Write(mutualFriendsError.ToString());
                                    }
                                    // Failure is reported only when both the friends request and
                                    // the mutual friends request fail.
                                    NotifyLoadComplete(false);
                                }
                            });
                        }

                    });
            }
            // The timeline loads alongside the profile requests; the SetLoadingStatus call
            // afterwards picks up the feed's final loading state.
            await this.FeedVm.AwaitLoad(isRefresh);
            SetLoadingStatus();
        }

        /// <summary>
        /// Reloads the timeline only if it has already been created; this never creates the feed.
        /// </summary>
        public void LoadTimelineIfExpired()
        {
            if (feedVm != null) {
                feedVm.Load(false);
            }
        }

        public void OnDeleteComplete(bool result, string postId, Exception error, bool errorHandled, Action<bool, bool> uiCallback)
        {
            // Success needs both no error and a true result; anything else takes the failure
            // branch and is reported through uiCallback.
            if (error == null && result)
            {
                // The try only covers scheduling on the dispatcher. Exceptions thrown inside the
                // delegate happen later on the UI thread and are not caught here.
                try
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                        {
                            // The post is removed from the shown feed, and the feed cache is
                            // deleted so that a later load does not bring the deleted post back
                            // from the cache.
                            PeopleHubHelper.InvalidateFeed(UserId);
                            Feed.RemovePost(postId);
                            FeedVm.DeleteCache();
                            if (uiCallback != null)
                            {
                                uiCallback(true, errorHandled);
                            }

                        });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (uiCallback != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            uiCallback(false, errorHandled);
                        });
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
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        uiCallback(false, errorHandled);
                    });
                }
            }
        }

        public void Poke(Action<bool, bool> onComplete)
        {
            // The poke is sent to UserId; this does not change any state on the view model.
            FacebookData.Current.Post<BooleanResponse>("pokes.poke", new Dictionary<string, string>
		    {
		      {
		        "uid",
		        UserId
		      }
		    }, (response, error, handled) => OnPokeComplete(response, error, handled, onComplete));
        }

        public void SendOrAcceptFriendRequest(Action<bool, bool> onComplete)
        {
            // Friend actions are never sent on the user's own profile.
            if (UserId == LoggedInUserId)
            {
                return;
            }
            // A pending incoming request is accepted. The status becomes AlreadyFriends before the
            // call, and OnFriendConfirmedOrIgnored reloads the profile on success.
            if (FriendStatus == FriendStatus.CanConfirmFriendsRequest)
            {
                FriendStatus = FriendStatus.AlreadyFriends;
                FacebookData.Current.Post<BooleanResponse>("friends.confirm", new Dictionary<string, string>
			    {
			      { "uid", UserId },
			      { "confirm", "1" }
			    }, (response, error, handled) => OnFriendConfirmedOrIgnored(true, response, error, handled, onComplete));
                return;
            }
            // Every other status sends a new request, with the status set to awaiting confirmation
            // before the call.
            FriendStatus = FriendStatus.AwaitingConfirmationFromFriend;
            FacebookData.Current.Post<BooleanResponse>("friends.add", new Dictionary<string, string>
		    {
		      { "uid", UserId }
		    }, (response, error, handled) => OnFriendRequestSent(response, error, handled, onComplete));
        }

        public void UnfriendUser(Action<bool, bool> onComplete)
        {
            // Unfriending needs a UserId and a current friendship. The status is not changed here;
            // the reload after success sets it.
            if (string.IsNullOrEmpty(UserId) || FriendStatus != FriendStatus.AlreadyFriends)
            {
                return;
            }
            FacebookData.Current.Post<BooleanResponse>("friends.remove", new Dictionary<string, string>
            {
              { "uid", UserId }
            }, (response, error, handled) => UnfriendUserComplete(response, error, handled, onComplete));
        }

        public static void InvalidateNotificationsCache(string loggedInUserId)
        {
            CacheHelper.InvalidateNotificationsCache(loggedInUserId);
        }

        /// <summary>
        /// A null entry counts as valid, so the "nothing cached" case passes through; only a
        /// non-null entry that lacks a User is rejected.
        /// </summary>
        private static bool IsCachedInfoValid(CachedUserInfo cachedUserInfo)
        {
            return cachedUserInfo == null || cachedUserInfo.User != null;
        }

        private void LoadFromWeb()
        {
            isProfileLoading = true;
            // The multiquery is built for UserId with 4 as its count. Its results come back in a
            // fixed order: user, liked pages, photos, subscriptions, subscribers, significant
            // other, friendship row, friend requests.
            FacebookData.Current.Multiquery(FqlQueries.GetUserProfileInfo(UserId, 4), delegate(List<object> results, Exception error)
            {
                isProfileLoading = false;
                SetLoadingStatus();
                // A non-empty result list is expected to hold all eight result sets, since indices
                // 0 through 7 are read below.
                if (error == null && results.Count > 0)
                {
                    List<User> list = results[0] as List<User>;
                    List<Page> list2 = results[1] as List<Page>;
                    List<Photo> list3 = results[2] as List<Photo>;
                    List<User> list4 = results[3] as List<User>;
                    List<User> list5 = results[4] as List<User>;
                    List<User> list6 = results[5] as List<User>;
                    List<Friend> list7 = results[6] as List<Friend>;
                    List<Request> list8 = results[7] as List<Request>;
                    // Likes and subscriptions are sorted by name before they are shown and cached.
                    list2 = list2.OrderBy((Page p) => p.Name).ToList();
                    list4 = list4.OrderBy((User p) => p.Name).ToList();
                    // When the user query returns no rows, nothing is published and
                    // NotifyLoadComplete is not called.
                    if (list.Any())
                    {
                        User = list[0];
                        // The status is decided in this order: own profile, then an existing
                        // friendship row, then no request (AreNotFriends), then a request sent by
                        // the current user (awaiting), and otherwise an incoming request. Example:
                        // one request whose UidFrom is another user gives
                        // CanConfirmFriendsRequest.
                        if (LoggedInUserId == UserId)
                        {
                            // The fields are written directly here; the assignments through the
                            // properties further down raise the change notifications.
                            friendStatus = FriendStatus.AlreadyFriends;
                        }
                        else if (list7 != null && list7.Count > 0)
                        {
                            friendStatus = FriendStatus.AlreadyFriends;
                        }
                        else if (list8.Count == 0)
                        {
                            friendStatus = FriendStatus.AreNotFriends;
                        }
                        else if (list8[0].UidFrom == Services.AppAndUserSettings.AppSettings.CurrentUserId)
                        {
                            friendStatus = FriendStatus.AwaitingConfirmationFromFriend;
                        }
                        else
                        {
                            friendStatus = FriendStatus.CanConfirmFriendsRequest;
                        }
                        // A missing or empty status message becomes a blank StatusMessage rather
                        // than null.
                        if (User.Status == null || string.IsNullOrEmpty(User.Status.Message))
                        {
                            latestStatus = new StatusMessage();
                        }
                        else
                        {
                            latestStatus = list[0].Status;
                        }
                        // The significant other's name and picture are copied onto the User
                        // object, so they are also stored in the cache snapshot.
                        if (list6 != null && list6.Count > 0)
                        {
                            User.SignificantOtherName = list6[0].Name;
                            User.SignificantOtherPicture = list6[0].PictureSquare;
                        }
                        CanPost = User.CanPost;
                        LikesThumbnailUri = list2;
                        PhotosThumbnailUri = list3;
                        SubscriptionsThumbnailUri = list4;
                        SubscribersThumbnailUri = list5;
                        // Assigning through the properties raises the events and the dependent
                        // button flags, after the fields were set above.
                        FriendStatus = friendStatus;
                        LatestStatus = latestStatus;
                        // The snapshot is written only after every property is set, so the cache
                        // holds the complete profile.
                        UpdateCache();
                        NotifyLoadComplete(true);
                    }
                }
                else
                {
                    if (error != null)
                    {
                        Log.Write(error.ToString());
                    }
                    NotifyLoadComplete(false);
                }
            }, null);
        }

        /// <summary>
        /// On success the profile is reloaded with a refresh, and the friend status is updated by
        /// that load. The callback always runs on the dispatcher with the computed success flag.
        /// </summary>
        private void UnfriendUserComplete(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            bool success = false;
            if (error == null && response != null && response.Result)
            {
                try
                {
                    success = true;
                    Load(true);
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
            }
            if (onComplete != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    onComplete(success, handledError);
                });
            }
        }

        /// <summary>
        /// On success, the requests, home page and notifications caches are cleared both in memory
        /// and in persisted storage. Confirming also clears the friends service cache and reloads
        /// the profile; ignoring does neither.
        /// </summary>
        private void OnFriendConfirmedOrIgnored(bool confirmed, BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null && response.Result)
            {
                try
                {
                    Cache.Current.Invalidate(string.Format("Requests_{0}", LoggedInUserId));
                    Cache.Current.Invalidate("HomePage");
                    string.Format("Requests_{0}", LoggedInUserId).DeleteCache(LoggedInUserId);
                    "HomePage".DeleteCache(LoggedInUserId);
                    InvalidateNotificationsCache(LoggedInUserId);
                    if (confirmed)
                    {
                        FriendsService.Current.InvalidateCache(false);
                        Load(true);
                    }
                    if (onComplete == null) return;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        onComplete(true, handledError);
                    });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete == null) return;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        onComplete(false, handledError);
                    });
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
                if (onComplete == null) return;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    onComplete(false, handledError);
                });
            }
        }

        /// <summary>
        /// On success the awaiting status is set again and written to the cache, so a later cached
        /// load shows the pending request.
        /// </summary>
        private void OnFriendRequestSent(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null && response.Result)
            {
                try
                {
                    FriendStatus = FriendStatus.AwaitingConfirmationFromFriend;
                    UpdateCache();
                    if (onComplete == null) return;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        onComplete(true, handledError);
                    });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete == null) return;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        onComplete(false, handledError);
                    });
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
                if (onComplete == null) return;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    onComplete(false, handledError);
                });
            }
        }

        /// <summary>
        /// A poke changes no state; this only turns the response into the onComplete result on the
        /// dispatcher.
        /// </summary>
        private void OnPokeComplete(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null && response.Result)
            {
                try
                {
                    if (onComplete == null) return;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        onComplete(true, handledError);
                    });
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    if (onComplete == null) return;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        onComplete(false, handledError);
                    });
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
                if (onComplete == null) return;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    onComplete(false, handledError);
                });
            }
        }

        private void SetLoadingStatus()
        {
            // The feed counts only if it exists. Reading feedVm directly avoids creating the feed
            // just to check its state.
            IsLoading = isContactInfoLoading || isProfileLoading || isFriendsInfoLoading || isProfilePictureAlbumLoading || ((feedVm != null) ? feedVm.IsLoading : false);
        }

        /// <summary>
        /// Stores a snapshot of the current properties in memory for CacheLifetimes.UserProfile.
        /// Only the logged-in user's profile is also written to persisted storage, which is the
        /// copy LoadAsync falls back to.
        /// </summary>
        private void UpdateCache()
        {
            var cachedInfo = new CachedUserInfo
            {
                User = User,
                FriendsThumbnailUris = FriendsThumbnailUri,
                LikesThumbnailUris = LikesThumbnailUri,
                PhotosThumbnailUris = PhotosThumbnailUri,
                SubscriptionsThumbnailUris = SubscriptionsThumbnailUri,
                SubscribersThumbnailUris = SubscribersThumbnailUri,
                ContactInfo = ContactInfo,
                FriendStatus = FriendStatus,
                LatestStatus = LatestStatus,
                ProfilePictureAlbumId = ProfilePictureAlbumId
            };
            var key = string.Format("Profile_{0}", UserId);
            Cache.Current.Set(key, cachedInfo, DateTime.Now.Add(CacheLifetimes.UserProfile));
            if (UserId == LoggedInUserId)
            {
                key.WriteCache(cachedInfo, CacheLifetimes.UserProfile, LoggedInUserId);
            }
        }

        private void UpdateContactInfo(List<ContactInfo> contactInfoList, Exception error)
        {
            isContactInfoLoading = false;
            SetLoadingStatus();
            // An empty list makes contactInfoList[0] throw; the catch logs the exception, and
            // ContactInfo keeps its previous value.
            if (error == null)
            {
                try
                {
                    ContactInfo = contactInfoList[0];
                    UpdateCache();
                    return;
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    return;
                }
            }
            Log.Write(error.ToString());
        }

        private void AlbumIdReturned(List<Album> albums, Exception error)
        {
            isProfilePictureAlbumLoading = false;
            SetLoadingStatus();
            // The id is kept only when the first album returned really is of type "profile";
            // otherwise ProfilePictureAlbumId keeps its previous value.
            if (albums != null && albums.Count > 0 && albums[0].Type.Equals("profile"))
            {
                ProfilePictureAlbumId = albums[0].AlbumId;
                UpdateCache();
            }
        }
    }
}
