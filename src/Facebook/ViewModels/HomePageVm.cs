/*
 * Backs the home page by combining the news feed, the logged-in user's view model and the shared
 * FriendsService. Their property changes are forwarded under this class's own names, so the page
 * binds only to this object. Load fans out to all three children and, once per instance, schedules
 * a query for the user's places settings, which updates the app's user settings. Reset clears the
 * user, the feed, the live tiles and the push log directory.
 */
namespace Facebook.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Facebook.Extensions;
    using Facebook.Helpers;
    using Facebook.Models;
    using Facebook.Services;

    public class HomePageVm : LoadableViewModel
    {
        private readonly UserVm user;
        private readonly FeedVm feed = new FeedVm { FeedType = FeedType.NewsFeed, ViewPortCacheKey = "HomeFeedViewPort_{0}_{1}" };
        /// <summary>
        /// FriendsService.Current is a shared instance, not one created by this view model.
        /// </summary>
        private readonly FriendsService friends = FriendsService.Current;
        private User newUser;
        private int requestCount, unreadMessageCount;
        private bool hasQueriedPlacesSettings;
        
        public HomePageVm()
        {
            this.user = new UserVm();
            // All three children report through one handler, which tells them apart only by
            // property name.
            this.user.PropertyChanged += this.ChildVm_PropertyChanged;
            this.feed.PropertyChanged += this.ChildVm_PropertyChanged;
            this.friends.PropertyChanged += this.ChildVm_PropertyChanged;
        }

        public User User
        {
            get
            {
                // On first read the user is copied from CurrentUser's id, name and large picture;
                // later CurrentUser changes do not update this copy.
                return this.newUser ?? (this.newUser = new User { UserId = this.CurrentUser.UserId, Name = this.CurrentUser.Name, PictureBig = this.CurrentUser.PictureBig });
            }

            set
            {
                // Assigning the same instance raises no notice; RequestCount and
                // UnreadMessageCount below follow the same rule for equal values.
                if (this.newUser != value)
                {
                    this.newUser = value;
                    this.RaisePropertyChanged(() => this.User);
                }
            }
        }

        public FeedVm Feed
        {
            get { return this.feed; }
        }

        public UserVm LoggedInUserVm
        {
            get { return this.user; }
        }

        public FriendsService FriendService
        {
            get { return this.friends; }
        }

        public int RequestCount
        {
            get
            {
                return this.requestCount;
            }

            set
            {
                if (this.requestCount == value)
                {
                    return;
                }

                this.requestCount = value;
                this.RaisePropertyChanged(() => this.RequestCount);
            }
        }

        public int UnreadMessageCount
        {
            get
            {
                return this.unreadMessageCount;
            }

            set
            {
                if (value == this.unreadMessageCount)
                {
                    return;
                }

                this.unreadMessageCount = value;
                this.RaisePropertyChanged(() => this.UnreadMessageCount);
            }
        }

        public List<User> Friends
        {
            // Null when the friends service or its list has not been filled.
            get { return this.friends != null && this.friends.FriendsWithCurrentUser != null ? this.friends.FriendsWithCurrentUser : null; }
        }

        public List<Page> Pages
        {
            get { return this.user.Pages; }
        }

        public List<Group> Groups
        {
            get { return this.user.Groups; }
        }

        public List<FriendList> FriendLists
        {
            get { return this.user.FriendLists; }
        }

        public override void Load(bool isRefresh)
        {
            // Each child is asked to load with the same refresh flag.
            this.feed.Load(isRefresh);
            this.user.Load(isRefresh);
            this.friends.Load(isRefresh);

            if (!this.hasQueriedPlacesSettings)
            {
                // The flag is set before scheduling, so later loads and refreshes never queue the
                // query again.
                this.hasQueriedPlacesSettings = true;
                // The query is handed to a Timeout with a three-second span, and its result goes
                // to the static UpdatePlacesSettings.
                new Timeout(() => FacebookData.Current.Query<List<PlaceSetting>>(FqlQueries.GetPlacesSettings(), UpdatePlacesSettings), System.TimeSpan.FromSeconds(3));
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        public void Reset()
        {
            // After Reset the User getter no longer copies from CurrentUser, because newUser now
            // holds an empty User.
            this.User = new User();
            this.feed.Reset();
            TileService.ClearAllTiles();
            IsoStorageFileExtensions.DeleteDirectoryContent("/PushLogs");
        }

        private static void UpdatePlacesSettings(List<PlaceSetting> settings, System.Exception error)
        {
            if (error == null)
            {
                try
                {
                    // First throws when a setting is missing, and the catch logs it; a missing
                    // "places_here_now" changes neither flag, while a missing "places_opt_in"
                    // leaves the here-now value already written. Example: here-now "1" and opt-in
                    // "enabled" turn both flags on, and here-now "0" turns that flag off.
                    AppAndUserSettings.UserSettings.GetHereNowEnabled = settings.First(s => s.Setting == "places_here_now").Value == "1";
                    AppAndUserSettings.UserSettings.TaggingOptInEnabled = settings.First(s => s.Setting == "places_opt_in").Value == "enabled";
                }
                catch (System.Exception ex)
                {
                    Log.Write(ex.ToString());
                }
            }
            else
            {
                Log.Write(error.ToString());
            }
        }

        private void ChildVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Pages":
                    this.RaisePropertyChanged(() => this.Pages);
                    break;
                case "FriendLists":
                    this.RaisePropertyChanged(() => this.FriendLists);
                    break;
                case "Feed":
                    // A "Feed" notice from a child re-raises Feed, which is the FeedVm itself.
                    this.RaisePropertyChanged(() => this.Feed);
                    break;
                case "Groups":
                    this.RaisePropertyChanged(() => this.Groups);
                    break;
                case "FriendsWithCurrentUser":
                    this.RaisePropertyChanged(() => this.Friends);
                    break;
                case "CurrentUser":
                    RaisePropertyChanged(() => CurrentUser);
                    break;
                case "DataLoadFailed":
                    // DataLoadFailed is copied only from senders that are ViewModelBase instances,
                    // but the notice is raised for any sender.
                    var viewModelBase = sender as ViewModelBase;
                    if (viewModelBase != null)
                    {
                        this.DataLoadFailed = viewModelBase.DataLoadFailed;
                    }

                    this.RaisePropertyChanged("DataLoadFailed");
                    break;
            }
        }
    }
}
