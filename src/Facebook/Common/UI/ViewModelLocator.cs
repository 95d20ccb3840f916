/*
 * Hands out view models from static fields so that repeated requests can reuse one instance. The
 * id-keyed getters keep one cached instance per kind and replace it only when the requested id
 * differs from the cached one's. The plain properties create their instance once and keep it.
 * Instances that need the logged-in user id read it from AuthenticationService when they are
 * created. The album and photo page view models are built fresh on every call.
 */
using Facebook.Common.UI.Services;
using Facebook.Localization;
using Facebook.Services;
using Facebook.ViewModels;

namespace Facebook.Common.UI
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Each field holds at most one instance, so asking for a different id overwrites the cache
        /// and only the most recently requested entity is kept.
        /// </summary>
        private static FriendListVm friendListViewModel;
        private static FriendsService friendsViewModel;
        private static GroupVm groupVm;
        private static HomePageVm homePageVm;
        private static PeopleHubSettingsVm hubVm;
        private static NewAlbumVm newAlbumViewModel;
        private static PageVm pageViewModel;
        private static PlaceDetailVm placeDetailVm;
        private static ProfileVm profileVm;

        /// <summary>
        /// Goes through HomePageViewModel, so the first read also creates the home page view model.
        /// </summary>
        public static UserVm CurrentUserViewModel
        {
            get { return HomePageViewModel.LoggedInUserVm; }
        }

        public static FriendsService FriendsViewModel
        {
            get
            {
                // LoggedInUserId is assigned only on this first access, and later reads return the
                // same object without reassigning it.
                if (friendsViewModel == null)
                {
                    friendsViewModel = FriendsService.Current;
                    friendsViewModel.LoggedInUserId = AuthenticationService.Instance.AppSettings.CurrentUserId;
                }
                return friendsViewModel;
            }
        }

        public static HomePageVm HomePageViewModel
        {
            get
            {
                // The null-coalescing assignment creates the instance once, and the user id is
                // captured at that moment.
                return homePageVm ?? (homePageVm = new HomePageVm
                {
                    LoggedInUserId = AuthenticationService.Instance.AppSettings.CurrentUserId
                });
            }
        }

        public static PlaceDetailVm PlaceDetailViewModel
        {
            get
            {
                return placeDetailVm ?? (placeDetailVm = new PlaceDetailVm
                {
                    LoggedInUserId = AuthenticationService.Instance.AppSettings.CurrentUserId
                });
            }
        }

        public static FriendListVm GetFriendListViewModel(string friendListId)
        {
            // Example: asking for "a" twice returns the same instance, asking for "b" replaces it,
            // and asking for "a" again builds a new instance, so any state held by the first one
            // is gone.
            if (friendListViewModel == null || friendListViewModel.FriendListId != friendListId)
            {
                friendListViewModel = new FriendListVm
                {
                    FriendListId = friendListId
                };
            }
            return friendListViewModel;
        }

        public static GroupVm GetGroupViewModel(string groupId)
        {
            if (groupVm == null || groupVm.GroupId != groupId)
            {
                groupVm = new GroupVm
                {
                    GroupId = groupId
                };
            }
            return groupVm;
        }

        public static NewAlbumVm GetNewAlbumViewModel()
        {
            // Always builds a new instance, and the field is overwritten each time.
            newAlbumViewModel = new NewAlbumVm();
            return newAlbumViewModel;
        }

        public static PageVm GetPageViewModel(string pageId)
        {
            if (pageViewModel == null || pageViewModel.PageId != pageId)
            {
                pageViewModel = new PageVm
                {
                    PageId = pageId,
                };
            }
            return pageViewModel;
        }

        public static PeopleHubSettingsVm GetPeopleHubSettingsViewModel()
        {
            // Takes PeopleHubSettingsVm.Current on first use and keeps that reference.
            if (hubVm == null)
                hubVm = PeopleHubSettingsVm.Current;

            return hubVm;
        }

        public static PhotoPageViewModel GetPhotoPageViewModel(PhotoService photoService, AlbumService albumService)
        {
            // Not cached, so every call returns a separate instance built from the given services.
            return new PhotoPageViewModel(photoService, albumService);
        }

        public static ProfileVm GetProfileViewModel(string userId)
        {
            // Only UserId is compared, so a cached profile is reused even if the logged-in user id
            // has changed since it was built.
            if (profileVm == null || profileVm.UserId != userId)
            {
                profileVm = new ProfileVm
                {
                    UserId = userId, 
                    LoggedInUserId = AuthenticationService.Instance.AppSettings.CurrentUserId
                };
            }
            return profileVm;
        }
    }
}
