/*
 * Backs the place detail screen: it loads a place and the people checked in there, lets the user
 * like or unlike the page, check in with tagged friends and privacy settings, flag the place, and
 * upload photos linked to a check-in. LoadAsync fills Place and UsersHereNow from the cache entry
 * "Place_{PlaceId}" or from a four-result multiquery, then resets the privacy, photo and tag state
 * and loads the feed. The feed is a lazily built TimelineFeedVm whose property changes are
 * re-raised here. Each server action posts through FacebookData.Current and completes in a private
 * handler that reports (success, handledError) to the caller's callback through the dispatcher.
 * PlaceId must be set before loading or posting, and Checkin and AddPrivacy depend on state that
 * LoadAsync creates.
 */
using System.Runtime.CompilerServices;
using Facebook.Models;
using Facebook.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Facebook.Api;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Utils;

namespace Facebook.ViewModels
{
	/// <summary>
	/// Implements IUploadable, so upload progress is exposed through IsUploading, Steps and
	/// StepsCompleted, which refresh the shared progress bar rather than raising property changes.
	/// </summary>
	public class PlaceDetailVm : LoadableViewModel, IUploadable
    {
        private string likeCountText;
        private string checkinsStatus;
        private string friendsName;
        private BitmapImage mapImage;
        private MapItem mapItem;
        /// <summary>
        /// Backing field for Place; its setter also rebuilds MapItem.
        /// </summary>
        private Place placeVm;
        private PrivacySettingsVm privacySettings;
        private List<User> usersHereNow;
        /// <summary>
        /// Created on first read of FeedVm and then kept for the life of this view model.
        /// </summary>
        private TimelineFeedVm feedVm;
	    private BitmapImage photoToUpload;
	    private byte[] photoToUploadBinary;
	    private PostFilter postFilter;
        private ObservableCollection<PictureInfo> previewImages;
	    private bool isUploading;
	    private double steps;
	    private double stepsCompleted;
	    /// <summary>
	    /// Starts as true, meaning the user is treated as not yet a fan until a load says
	    /// otherwise.
	    /// </summary>
	    private bool canAddPage = true;
        private bool canChangeFolder;
        /// <summary>
        /// Starts as an empty list, so TaggedFriendsUserIds can be read before anything is tagged.
        /// </summary>
        private List<User> taggedFriends = new List<User>();



        /// <summary>
        /// Raises no PropertyChanged; the only side effect of a change is asking
        /// FacebookData.Current to recompute its progress bar.
        /// </summary>
        public bool IsUploading
        {
            get
            {
                return isUploading;
            }
            set
            {
                if (isUploading != value)
                {
                    isUploading = value;
                    FacebookData.Current.UpdateProgressBar();                    
                }
            }
        }

		public string LikeCountText
        {
            get
            {
                return likeCountText;
            }
            set
            {
                if (value != likeCountText)
                {
                    likeCountText = value;
                    RaisePropertyChanged(() => LikeCountText);
                }
            }
        }

	    /// <summary>
	    /// Total number of upload steps; UploadPhotos sets it to the preview image count plus one.
	    /// </summary>
	    public double Steps
	    {
		    get { return steps;  }
		    set
		    {
			    if (value != steps)
			    {
				    steps = value;
				    FacebookData.Current.UpdateProgressBar();
			    }
		    }
	    }

	    /// <summary>
	    /// Grows by one for each photo that uploads successfully, so with three images and Steps =
	    /// 4 a full run stops at 3.
	    /// </summary>
	    public double StepsCompleted
	    {
		    get { return stepsCompleted; }
		    set
		    {
			    if (value != stepsCompleted)
			    {
				    stepsCompleted = value;
				    FacebookData.Current.UpdateProgressBar();
			    }
		    }
	    }

        /// <summary>
        /// True when the user can like the page and false when they can unlike it; LikeLabelText is
        /// derived from it, so both are raised.
        /// </summary>
        public bool CanAddPage
        {
            get
            {
                return canAddPage;
            }
            set
            {
                if (value != canAddPage)
                {
                    canAddPage = value;
                    RaisePropertyChanged(() => CanAddPage);
                    RaisePropertyChanged(() => LikeLabelText);
                }
            }
        }

	    public CheckinEntry CheckIn { get; set; }

	    /// <summary>
	    /// Needs a loaded Place and a known device location, and the distance that GetDistance
	    /// computes must be no more than 3000. Place raises this property when it changes, but a
	    /// change of device location does not.
	    /// </summary>
	    public bool CheckinEnabled
	    {
		    get
		    {
				return Place != null && LocationService.Current.HasLocation && LocationExtensions.GetDistance(Place.Coordinates, LocationService.Current.Location.Latitude, LocationService.Current.Location.Longitude) <= 3000;
		    }
	    }

	    public string CheckinsStatus
        {
            get
            {
                return checkinsStatus;
            }
            set
            {
                if (value != checkinsStatus)
                {
                    checkinsStatus = value;
                    RaisePropertyChanged(() => CheckinsStatus);
                    RaisePropertyChanged(() => CheckinsStatusVisibility);
                }
            }
        }

        /// <summary>
        /// Collapses the status text when it is null or empty, so setting CheckinsStatus to
        /// string.Empty hides it.
        /// </summary>
        public Visibility CheckinsStatusVisibility
        {
            get
            {
                return !string.IsNullOrEmpty(CheckinsStatus) 
                    ? Visibility.Visible 
                    : Visibility.Collapsed;
            }
        }

        public bool CurrentUserIsFan { get; set; }

        /// <summary>
        /// This and Feed forward to FeedVm; reading either one creates the feed view model if
        /// needed.
        /// </summary>
        public int NewStoriesCount
        {
            get
            {
                return FeedVm.NewStoriesCount;
            }
        }

        public GroupedFeed Feed
        {
            get
            {
                return FeedVm.Feed;
            }
        }

        /// <summary>
        /// Built lazily with the current PlaceId and PostFilter. LoadAsync sets FeedSourceId again,
        /// because PlaceId may be assigned after the first read.
        /// </summary>
        public TimelineFeedVm FeedVm
        {
            get
            {
                if (feedVm == null)
                {

                    feedVm = new TimelineFeedVm
                    {
                        FeedType = FeedType.Multiquery,
                        FeedSourceId = PlaceId,
                        PostFilter = PostFilter
                    };
                    // Relays the feed's NewStoriesCount, Feed and IsLoading changes through
                    // FeedVmPropertyChanged.
                    feedVm.PropertyChanged += FeedVmPropertyChanged;
                }
                return feedVm;
            }
        }

        public string FriendsName
        {
            get
            {
                return friendsName;
            }
            set
            {
                if (value != friendsName)
                {
                    friendsName = value;
                    RaisePropertyChanged(() => FriendsName);
                    RaisePropertyChanged(() => WithString);
                }
            }
        }
		
	    public bool HasPhoneNumber
	    {
		    get { return Place != null && !string.IsNullOrWhiteSpace(Place.Phone); }
	    }

        /// <summary>
        /// Picks the singular or plural check-in label from HereNowCount, so it reads usersHereNow
        /// the same way.
        /// </summary>
        public string HereNow
        {
            get
            {
                return HereNowCount.CountLabel(StringLibrary.LabelOneCheckin, StringLibrary.LabelXCheckins);
            }
        }

        /// <summary>
        /// Reads the list's Count directly, so UsersHereNow must be set first, as LoadAsync does
        /// before anything else.
        /// </summary>
        public int HereNowCount
        {
            get
            {
                return usersHereNow.Count;
            }
        }

        public string LikeLabelText
        {
            get
            {
                return !CanAddPage ? StringLibrary.LabelUnlike : StringLibrary.LabelLike;
            }
        }

        public BitmapImage MapImage
        {
            get
            {
                return mapImage;
            }
            set
            {
                if (value != mapImage)
                {
                    mapImage = value;
                    RaisePropertyChanged(() => MapImage);
                }
            }
        }

        public MapItem MapItem
        {
            get
            {
                return mapItem;
            }
            set
            {
                if (value != mapItem)
                {
                    mapItem = value;
                    RaisePropertyChanged(() => MapItem);
                }
            }
        }

		/// <summary>
		/// Setting null also drops the stored binary copy, so the image and its bytes are cleared
		/// together.
		/// </summary>
		public BitmapImage PhotoToUpload
        {
            get
            {
                return photoToUpload;
            }
            set
            {
				if (value != photoToUpload)
				{
					if (value == null)
					{
						photoToUploadBinary = null;							
					}
					photoToUpload = value;
					RaisePropertyChanged(() => PhotoToUpload);
			    }
            }
        }

        /// <summary>
        /// Each change rebuilds MapItem from the new place, or sets it to null when the place is
        /// null, and raises the properties that depend on Place.
        /// </summary>
        public Place Place
        {
            get
            {
                return placeVm;
            }
            set
            {
                if (value != placeVm)
                {
                    placeVm = value;
                    MapItem mapItemInfo = null;
                    if (placeVm != null)
                    {
                        // new Uri with UriKind.Absolute throws UriFormatException if PictureUrl is
                        // not an absolute URI, so a loaded place needs a full picture URL.
                        mapItemInfo = new MapItem
                        {
							ImageURL = new Uri(placeVm.PictureUrl, UriKind.Absolute),
                            Coordinates = placeVm.Coordinates,
							Name = placeVm.Name
                        };
                    }
                    MapItem = mapItemInfo;
                    RaisePropertyChanged(() => Place);
                    RaisePropertyChanged(() => CheckinEnabled);
                    RaisePropertyChanged(() => HasPhoneNumber);
                }
            }
        }

        public string PlaceId { get; set; }

        public Album SelectedAlbum { get; set; }

	    /// <summary>
	    /// Also pushes the filter into FeedVm, which creates the feed view model if it does not
	    /// exist yet. No change notification is raised.
	    /// </summary>
	    public PostFilter PostFilter
	    {
		    get
		    {
			    return postFilter;
		    }
		    set
		    {
			    postFilter = value;
			    FeedVm.PostFilter = value;
		    }
	    }

        public PrivacySettingsVm PrivacyVm
        {
            get
            {
                return privacySettings;
            }
            set
            {
                if (value != privacySettings)
                {
                    privacySettings = value;
                    RaisePropertyChanged(() => PrivacyVm);
                }
            }
        }

	    /// <summary>
	    /// Replacing the list recomputes FriendsName: null when the list is empty, otherwise a
	    /// summary from GetTagString. Changing the items inside the same list does not update the
	    /// name.
	    /// </summary>
	    public List<User> TaggedFriends
	    {
		    get
		    {
			    return taggedFriends;
		    }
		    set
		    {
			    if (value != taggedFriends)
			    {
				    taggedFriends = value;
				    if (TaggedFriends.Count == 0)
				    {
					    FriendsName = null;
				    }
			        else
			        {
                        FriendsName = GetTagString(taggedFriends);
			        }
			    }
		    }
	    }

        /// <summary>
        /// Returns a fresh list of ids on each read, so callers can change it without touching
        /// TaggedFriends.
        /// </summary>
        public List<string> TaggedFriendsUserIds
        {
	        get
	        {
		        var friendsList = new List<string>();
		        friendsList.AddRange(TaggedFriends.Select(f => f.UserId));
		        return friendsList;
	        }
        }

        /// <summary>
        /// Offers the label for the filter that is not in use: while the feed shows AllowedOnly it
        /// offers content from other users, and otherwise content from the page.
        /// </summary>
        public string TogglePostFilterText
        {
            get
            {
                return FeedVm.PostFilter == PostFilter.AllowedOnly ? StringLibrary.LabelContentFromOtherUsers : StringLibrary.LabelContentFromPage;
            }
        }

        /// <summary>
        /// When a non-null list arrives, the general Status is cleared, and CheckinsStatus shows
        /// the no-check-ins message only if the list is empty. HereNow and HereNowCount are raised
        /// because both are derived from this list.
        /// </summary>
        public List<User> UsersHereNow
        {
            get
            {
                return usersHereNow;
            }
            set
            {
                if (value != usersHereNow)
                {
                    usersHereNow = value;
                    if (usersHereNow != null)
                    {
                        Status = string.Empty;
                        CheckinsStatus = usersHereNow.Count > 0
                            ? string.Empty
                                : StringLibrary.MessageNoCheckins;
                    }
                    RaisePropertyChanged(() => HereNow);
                    RaisePropertyChanged(() => HereNowCount);
                    RaisePropertyChanged(() => UsersHereNow);
                }
            }
        }

        /// <summary>
        /// Gives the "with" label only while some friend name is set; FriendsName raises this
        /// property when it changes.
        /// </summary>
        public string WithString
        {
            get
            {
                return friendsName != null ? StringLibrary.CheckinWith : null;
            }
        }

        /// <summary>
        /// Created empty on first read, and again after ClearPreviewImages sets the field to null.
        /// </summary>
        public ObservableCollection<PictureInfo> PreviewImages
        {
            get { return previewImages ?? (previewImages = new ObservableCollection<PictureInfo>()); }
        }

	    public bool CanChangeFolder
	    {
		    get
		    {
			    return canChangeFolder;
		    }
		    set
		    {
			    if (value != canChangeFolder)
			    {
				    canChangeFolder = value;
				    RaisePropertyChanged(() => CanChangeFolder);
			    }
		    }
	    }

		/// <summary>
		/// Builds the tag summary: no list or an empty list gives string.Empty, and one friend
		/// gives that friend's name. With three friends it gives the first name followed by
		/// GetCountLabel(2, ...), which uses the plural "friends with you" format with the count 2.
		/// </summary>
		public static string GetTagString(List<User> selectedFriends)
        {
            int tagCount = selectedFriends == null ? 0 : selectedFriends.Count;
            if (tagCount <= 0)
            {
                return string.Empty;
            }
            if (tagCount == 1)
            {
                return selectedFriends[0].Name;
            }
            return string.Format("{0} {1}", selectedFriends[0].Name, GetCountLabel(tagCount - 1, StringLibrary.LabelText1FriendWithYou, StringLibrary.LabelTextXFriendsWithYou));
        }

        /// <summary>
        /// Flips CanAddPage before the request so the button changes at once. AddPageComplete flips
        /// it back if the request fails. When the user could still add the page, it posts
        /// pages.AddFan; otherwise it posts pages.removefan.
        /// </summary>
        public void AddPage(Action<bool, bool> onComplete)
        {
            var wasFan = CanAddPage;
            CanAddPage = !CanAddPage;

            if (wasFan)
            {
                FacebookData.Current.Post<BooleanResponse>(
                    "pages.AddFan",
                    new Dictionary<string, string>
                    {
                        {
                            "page_id", PlaceId
                        }
                    },
                    (r, e, h) => AddPageComplete(r, e, h, onComplete));
            }
            else
            {
                FacebookData.Current.Post<BooleanResponse>(
                    "pages.removefan",
                    new Dictionary<string, string>
                    {
                        {
                            "page_id", PlaceId
                        }
                    },
                    (r, e, h) => AddPageComplete(r, e, h, onComplete));
            }
        }

        /// <summary>
        /// Success needs no error and a true Result. Reloading with isRefresh true then fetches the
        /// fan state and fan count again. On any failure, including an exception thrown by Load,
        /// CanAddPage is flipped back to undo the change that AddPage made.
        /// </summary>
        private void AddPageComplete(BooleanResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null && response.Result)
            {
                try
                {
                    Load(true);
                    if (onComplete != null)
                    {
                        // Callbacks are sent through the dispatcher so the caller can update the
                        // UI from them.
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    CanAddPage = !CanAddPage;
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                    }
                }
            }
            else
            {
                if (error != null)
                {
                    Log.Write(error.ToString());
                }
                CanAddPage = !CanAddPage;
                if (onComplete != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                }
            }
        }

        /// <summary>
        /// Adds a "privacy" argument only when a privacy option is selected and it serializes to a
        /// non-empty JSON string. PrivacyVm must already exist, which LoadAsync ensures.
        /// </summary>
        private void AddPrivacy(Dictionary<string, string> args)
        {
            var privacy = PrivacyVm.SelectedPrivacy;
            if (privacy != null)
            {
                var json = privacy.GetJsonString();
                if (!string.IsNullOrEmpty(json))
                {
                    args.Add("privacy", json);
                }
            }
        }

        /// <summary>
        /// Allows a folder choice only when at least one preview image is queued. Reading
        /// PreviewImages creates the collection, so the null check never fails.
        /// </summary>
        public void CheckIfCanShowFolder()
        {
	        CanChangeFolder = PreviewImages != null && PreviewImages.Any();
        }

        /// <summary>
        /// Needs a loaded Place for its coordinates. Tagged user ids and the message are added only
        /// when present, then privacy is added, and the ids are passed on to the completion
        /// handler.
        /// </summary>
        public void Checkin(string message, Action<bool, bool> onComplete)
        {
            var tagArgs = new Dictionary<string, string>
            {
                {
                    "page_id", PlaceId
                },
                {
					"coords", FacebookData.Current.Serialize(new Coordinates
                    {
                        Latitude = Place.Coordinates.Latitude,
                        Longitude = Place.Coordinates.Longitude
                    })
                }
            };
            var userIds = TaggedFriendsUserIds;
            if (userIds != null && userIds.Count > 0)
            {
	            tagArgs.Add("tagged_uids", FacebookData.Current.Serialize(userIds));
            }
            if (!string.IsNullOrEmpty(message))
            {
                tagArgs.Add("message", message);
            }
            AddPrivacy(tagArgs);

            FacebookData.Current.Post<StringResponse>(
                "places.checkin",
                tagArgs,
                (r, e, h) => CheckinCompleted(r, e, h, message, userIds, onComplete));
        }

        /// <summary>
        /// On success it drops the cached place and the user's timeline cache so that later loads
        /// fetch fresh data. It then records a CheckinEntry from the returned id, which
        /// UploadPhotos can use later as its checkin id.
        /// </summary>
        private void CheckinCompleted(StringResponse postId, Exception error, bool handledError, string message, List<string> userIds, Action<bool, bool> onComplete)
        {
            if (error == null)
            {
                try
                {
                    // Must use the same key format as LoadAsync, otherwise the next load would
                    // still be served from the stale entry.
                    Cache.Current.Invalidate(string.Format("Place_{0}", PlaceId));
                    InvalidateTimelineCache();

                    if (userIds == null)
                    {
                        userIds = new List<string>();
                    }

                    if (postId != null)
                    {
                        CheckIn = new CheckinEntry
                        {
                            PlaceId = PlaceId,
                            CheckinTime = DateTime.UtcNow,
                            CheckinId = postId.Result,
                            Message = message,
                        };
                    }

                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                    }
                }
            }
            else if (onComplete != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }

        /// <summary>
        /// Formats the count with N0 before putting it into the label, so 1234 appears with
        /// current-culture group separators, such as "1,234". Only a count of exactly 1 uses the
        /// singular format.
        /// </summary>
        private static string GetCountLabel(int count, string single, string plural)
        {
            return string.Format(count == 1 ? single : plural, string.Format("{0:N0}", count));
        }

        /// <summary>
        /// Re-raises the feed's own property names on this view model, so bindings to
        /// NewStoriesCount and Feed here stay current. TogglePostFilterText is raised as well
        /// because it reads the feed's filter.
        /// </summary>
        private void FeedVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NewStoriesCount":
                case "Feed":
                    RaisePropertyChanged(e.PropertyName);
                    RaisePropertyChanged(() => TogglePostFilterText);
                    break;
                case "IsLoading":
                    RaisePropertyChanged(() => IsLoading);
                    break;
            }
        }

        /// <summary>
        /// Maps the flag to its API string. Any value not listed falls back to "info_incorrect", so
        /// the request is always sent with a known flag.
        /// </summary>
        public void Flag(PlaceFlag flag, Action<bool, bool> onComplete)
        {
            string flagType;
            switch (flag)
            {
                case PlaceFlag.InfoIncorrect:
                    flagType = "info_incorrect";
                    break;
                case PlaceFlag.Closed:
                    flagType = "closed";
                    break;
                case PlaceFlag.Duplicate:
                    flagType = "duplicate";
                    break;
                case PlaceFlag.Offensive:
                    flagType = "offensive";
                    break;
                default:
                    flagType = "info_incorrect";
                    break;
            }

            FacebookData.Current.Post<StringResponse>(
                "places.setFlag",
                new Dictionary<string, string>
                {
                    {
                        "page_id", PlaceId
                    },
                    {
                        "flag", flagType
                    },
                    {
                        "value", "true"
                    }
                },
                (r, e, h) => PlaceFlagged(r, e, h, onComplete));
        }

        /// <summary>
        /// A flag call counts as successful whenever no error came back; the response body is not
        /// checked.
        /// </summary>
        private void PlaceFlagged(StringResponse response, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            if (error == null)
            {
                try
                {
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    if (onComplete != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
                    }
                }
            }
            else if (onComplete != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }

        /// <summary>
        /// Resets the field without raising PropertyChanged, so bindings keep the old collection
        /// until PreviewImages is raised again.
        /// </summary>
        public void ClearPreviewImages()
        {
            previewImages = null;
        }

        /// <summary>
        /// Starts the asynchronous load without waiting for it, because the base signature returns
        /// void.
        /// </summary>
        public override void Load(bool isRefresh)
        {
            LoadAsync(isRefresh);
        }

	    public async Task LoadAsync(bool isRefresh)
        {
            // A load that is already running makes this call return at once, so the caller's
            // refresh request is dropped.
            if (IsLoading)
            {
                return;
            }

            object cachedPlace;
            // The cache is checked first. A refresh, or a missing entry, forces a fetch from the
            // server, and otherwise the cached place is applied right away.
            var wasFound = Cache.Current.TryGet(string.Format("Place_{0}", PlaceId), out cachedPlace);
            if (isRefresh || !wasFound)
            {
                // Clears the old place and sets an empty list of check-ins before the request, so
                // HereNowCount has a list to count while the load runs.
                Place = null;
                UsersHereNow = new List<User>();
                Status = StringLibrary.MessageLoading;
                CheckinsStatus = StringLibrary.MessageLoading;
                IsLoading = true;

                // Relies on the query returning results in this fixed order: places, users here
                // now, pages, and the user's fan rows. The first place and the first page are then
                // merged into one Place.
                FacebookData.Current.Multiquery(FqlQueries.GetPlaceById(PlaceId, LoggedInUserId), (results, error) =>
                {
                    IsLoading = false;
                    if (error == null)
                    {
                        try
                        {
                            // Any failed cast, or an empty places or pages list, throws here and
                            // is handled as a failed load in the catch below.
                            var places = (List<Place>)results[0];
                            var usersHere = (List<User>)results[1];
                            var pages = (List<Page>)results[2];
                            var fans = (List<Page>)results[3];
                            var tempPlace = places[0];
                            var tempPage = pages[0];
                            tempPlace.FanCount = tempPage.FanCount;
                            tempPlace.Phone = tempPage.Phone;
                            tempPlace.Location = tempPage.Location;
                            // Being a fan is taken from whether the fan query returned any row at
                            // all.
                            tempPlace.CurrentUserIsFan = fans.Any();
                            tempPlace.IsCommunityPage = tempPage.IsCommunityPage;
                            tempPlace.CoverUrl = tempPage.CoverPicture == null ? null : tempPage.CoverPicture.Source;
                            tempPlace.Visitors = tempPage.Visitors;
                            tempPlace.WebsiteUrl = tempPage.Website;
                            tempPlace.About = tempPage.About;
                            tempPlace.Attire = tempPage.Attire;
                            tempPlace.CompanyOverview = tempPage.CompanyOverview;
                            tempPlace.CulinaryTeam = tempPage.CulinaryTeam;
                            tempPlace.FoodStyles = tempPage.FoodStyles;
                            tempPlace.GeneralManager = tempPage.GeneralManager;
                            tempPlace.Hours = tempPage.Hours;
                            tempPlace.Mission = tempPage.Mission;
                            tempPlace.Parking = tempPage.Parking;
                            tempPlace.PaymentOptions = tempPage.PaymentOptions;
                            tempPlace.PressContact = tempPage.PressContact;
                            tempPlace.PriceRange = tempPage.PriceRange;
                            tempPlace.Products = tempPage.Products;
                            tempPlace.PublicTransit = tempPage.PublicTransit;
                            tempPlace.RestaurantServices = tempPage.RestaurantServices;
                            tempPlace.RestaurantSpecialties = tempPage.RestaurantSpecialties;

                            // Stores the merged place and its check-ins under the same key that
                            // Checkin invalidates, so later non-refresh loads skip the query.
                            Cache.Current.Set(string.Format("Place_{0}", PlaceId), new CachedPlace
                            {
                                Place = tempPlace,
                                UsersHereNow = usersHere
                            });

                            CurrentUserIsFan = tempPlace.CurrentUserIsFan;
                            CanAddPage = !CurrentUserIsFan;
                            // Chooses the label from the count: exactly one fan uses the singular
                            // label, and any other number, including zero, uses the plural label.
                            LikeCountText = tempPlace.FanCount == 1
                                ? StringLibrary.LabelLikeCount
                                : StringLibrary.LabelLikesCount;
                            // Place is set before UsersHereNow, so the map item and check-in state
                            // are ready when the check-in list is raised.
                            Place = tempPlace;
                            UsersHereNow = usersHere;
                        }
                        catch (Exception e)
                        {
                            Log.Write(e.ToString());
                            DataLoadFailed = true;
                            CheckinsStatus = StringLibrary.MessageLoadFailed;
                        }
                    }
                    else
                    {
                        Log.Write(error.ToString());
                        DataLoadFailed = true;
                        CheckinsStatus = StringLibrary.MessageLoadFailed;
                    }
                });
            }
            else
            {
                // The cache entry is taken to be a CachedPlace; only the Place_ key written above
                // is read here.
                var place = (CachedPlace)cachedPlace;
                CurrentUserIsFan = place.Place.CurrentUserIsFan;
                CanAddPage = !CurrentUserIsFan;
                Place = place.Place;
                UsersHereNow = place.UsersHereNow;
            }

            // Runs on both paths and does not wait for the multiquery, so privacy, photo and tag
            // state are reset even while the place is still loading.
            PrivacyVm = new PrivacySettingsVm();
            PhotoToUpload = null;
            TaggedFriends = new List<User>();
            PrivacyVm.UserId = LoggedInUserId;
            PrivacyVm.Load(isRefresh);

            // Points the feed at the current PlaceId before awaiting its load, covering the case
            // where FeedVm was created before PlaceId was set.
            FeedVm.FeedSourceId = PlaceId;
            await FeedVm.AwaitLoad(isRefresh);
        }

        public override void UnwireEventHandlers() {}

        /// <summary>
        /// Does nothing until Place is loaded. Delayed and background creation let the map bitmap
        /// decode without blocking the UI thread.
        /// </summary>
        public void LoadMapData(int height, int width)
        {
            if (Place != null)
            {
                MapImage = new BitmapImage
                {
                    CreateOptions = (BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation),
                    UriSource = LocationService.Current.GetMapImage(Place.Coordinates, height, width)
                };
            }
        }

        /// <summary>
        /// Builds the timeline feed key for the logged-in user with the Both filter, such as
        /// "Feed_Timeline_42-Both" for user 42. It removes that entry from both the per-user store
        /// and the shared cache.
        /// </summary>
        private void InvalidateTimelineCache()
        {
            var cacheName = string.Format("Feed_{0}_{1}", FeedType.Timeline, LoggedInUserId + "-" + PostFilter.Both);
            cacheName.DeleteCache(LoggedInUserId);
            Cache.Current.Invalidate(cacheName);
        }

	    /// <summary>
	    /// Uploads the queued preview images one at a time into the selected album, or into the
	    /// user's own photos when no album is selected. Every request carries the same caption and
	    /// checkin id.
	    /// </summary>
	    public void UploadPhotos(string checkinId, string caption, Action<bool, bool> onComplete)
	    {
		    string message = null;
		    if (!string.IsNullOrEmpty(caption))
		    {
			    // Turns Windows and old Mac line breaks into plain newlines, so "a\r\nb\rc"
			    // becomes "a\nb\nc".
			    message = caption.Replace("\r\n", "\n").Replace("\r", "\n");
		    }

		    var photoArgs = new Dictionary<string, string>
			    {
				    { "message", message },
				    { "checkin_id", checkinId }
			    };

	        // With two queued images, Steps becomes 3.
	        Steps = PreviewImages.Count + 1;

		    var id = LoggedInUserId;
		    if (SelectedAlbum != null)
		    {
			    id = SelectedAlbum.AlbumId;
		    }

		    UploadNextPhoto(checkinId, photoArgs, id, onComplete);
	    }

	    /// <summary>
	    /// Sends only the first image not yet posted. OnPhotoUploaded calls this method again, so
	    /// the images upload in sequence. When nothing is left, it returns without calling
	    /// onComplete.
	    /// </summary>
	    private void UploadNextPhoto(string checkinId, Dictionary<string, string> photoArgs, string id, Action<bool, bool> onComplete)
	    {
		    // Because images are picked by their Posted flag, a later call after a failure skips
		    // the images that already went up.
		    var picture = PreviewImages.Where(x => !x.Posted).FirstOrDefault();
		    if (picture != null)
		    {
				var files = new Queue<byte[]>();
				files.Enqueue(picture.Bytes);

				FacebookData.Current.UploadFile<Photo>(
					string.Format("{0}/photos", id),
					photoArgs,
					files,
					"image/jpeg",
					(p, e, h) => OnPhotoUploaded(p, checkinId, e, h, picture, photoArgs, id, onComplete));
		    }
	    }

	    /// <summary>
	    /// Removing an image does not update CanChangeFolder; call CheckIfCanShowFolder to refresh
	    /// it.
	    /// </summary>
	    public void RemoveSelectedPicture(PictureInfo picture)
        {
            PreviewImages.Remove(picture);
        }

	    /// <summary>
	    /// Copies the given images into a new collection, so later changes to the caller's
	    /// collection do not affect the upload queue.
	    /// </summary>
	    public void AddSelectedPictures(ObservableCollection<PictureInfo> postPictures)
	    {
		    previewImages = new ObservableCollection<PictureInfo>(postPictures);
		    CheckIfCanShowFolder();
		    RaisePropertyChanged(() => PreviewImages);
	    }

	    /// <summary>
	    /// A successful upload marks the image as posted, stores the returned object id and moves
	    /// progress forward. The next image is then uploaded, or success is reported once all
	    /// images are posted.
	    /// </summary>
	    private void OnPhotoUploaded(Photo photo, string checkinId, Exception error, bool handledError, PictureInfo picture, Dictionary<string, string> photoArgs, string id, Action<bool, bool> onComplete)
        {
            if (error == null && picture != null && photo != null)
            {
                picture.Posted = true;
                picture.FbId = photo.FqlObjectId;
			    StepsCompleted += 1;

				// All() is also true for an empty collection, so if the images are removed during
				// the upload, success is reported.
				if (PreviewImages.All(x => x.Posted))
				{
					if (onComplete != null)
					{
						Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(true, handledError));
					}
				}
				else
				{
					UploadNextPhoto(checkinId, photoArgs, id, onComplete);
				}
            }
            else if (onComplete != null)
            {
                // Any failure stops the chain and reports false for both values, including
                // handledError, regardless of the value that came back with the request.
                Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, false));
            }
        }

    }
}
