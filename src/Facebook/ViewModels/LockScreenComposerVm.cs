/*
 * Lets the user choose which albums feed the phone's lock screen images and whether one
 * full-screen image or a collage is shown, then saves that choice. Load reads the saved LockScreen
 * from the repository, records its album type and full-screen flag, and starts loading the user's
 * albums without waiting. Each time the album list reports new Albums, CreateLockScreenAlbums
 * rebuilds the selectable list and keeps earlier selections by id. Save waits for that album load,
 * rebuilds the list once more, persists the settings and starts the lock screen agent. The command
 * either requests lock screen access or saves and then opens the phone's lock screen settings.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Facebook.Common;
using Facebook.Common.Helpers;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Windows.Phone.System.UserProfile;
using Windows.System;
using LockScreen = Facebook.Models.LockScreen;

#endregion

namespace Facebook.ViewModels
{
    public class LockScreenComposerVm : LoadableViewModel
    {
        /// <summary>
        /// Source of the user's albums; its PropertyChanged event triggers CreateLockScreenAlbums.
        /// </summary>
        private readonly AlbumListVm albumListVm;
        /// <summary>
        /// Maps every album type except None to its localized display string; the values feed
        /// AlbumTypes and the setter of SelectedAlbumType searches them to find the key.
        /// </summary>
        private readonly Dictionary<LockScreenAlbumType, string> albumTypesInternal = new Dictionary<LockScreenAlbumType, string>();
        private readonly LockScreenRepository repository = new LockScreenRepository();
        public LockScreenComposerVm()
        {
            SetLockScreenCommand = new RelayCommand(() => HandleLockScreenCommand());
            albumListVm = new AlbumListVm {UserId = LoggedInUserId};
            albumListVm.PropertyChanged += AlbumVm_PropertyChanged;

            // None is filtered out so it is never offered as a choice.
            foreach (LockScreenAlbumType key in from LockScreenAlbumType val
                                                in Enum.GetValues(typeof (LockScreenAlbumType))
                                                where val != LockScreenAlbumType.None
                                                select val)
            {
                albumTypesInternal[key] = StringLibrary.ResourceManager.GetString(key.ToString());
            }
        }

        public List<string> AlbumTypes
        {
            get { return albumTypesInternal.Values.ToList(); }
        }

        public Visibility AlbumVisibility
        {
            get
            {
                return IsCustomAlbums
                           ? Visibility.Visible
                           : Visibility.Collapsed;
            }
        }

        public List<LockScreenAlbum> Albums
        {
            get { return LockScreen.Albums; }
            set
            {
                // Reference comparison; LockScreen is also raised because the list is stored on
                // it.
                if (LockScreen.Albums != value)
                {
                    LockScreen.Albums = value;

                    RaisePropertyChanged(() => LockScreen);
                    RaisePropertyChanged(() => Albums);
                }
            }
        }

        public bool AllAlbumsSelected
        {
            // An empty list counts as all selected, because All returns true for no elements.
            get { return Albums.All(album => album.Selected); }
            set
            {
                Albums.ForEach(a => a.Selected = value);

                RaisePropertyChanged(() => Albums);
                RaisePropertyChanged(() => AllAlbumsSelected);
            }
        }

        public bool CanSaveLockScreenSettings
        {
            get
            {
                // Null or empty lists and lists with no selected album all give false.
                if (Albums != null)
                {
                    foreach (LockScreenAlbum album in Albums)
                    {
                        if (album != null && album.Selected)
                            return true;
                    }
                }

                return false;
            }
        }

        public bool IsCollageImage
        {
            // Collage is the inverse of full screen, so both properties read and write the same
            // flag.
            get { return LockScreen.IsFullScreenImage != true; }
            set { LockScreen.IsFullScreenImage = !value; }
        }

        public bool IsFullScreenImage
        {
            get { return LockScreen.IsFullScreenImage; }
            set { LockScreen.IsFullScreenImage = value; }
        }

        public LockScreen LockScreen
        {
            get
            {
                // Created on first access so callers never see null; the default album type is the
                // first key stored in albumTypesInternal.
                if (lockScreen == null)
                {
                    lockScreen = new LockScreen {AlbumType = albumTypesInternal.Keys.First()};
                }

                return lockScreen;
            }
            set
            {
                if (lockScreen != value)
                {
                    lockScreen = value;
                    RaisePropertyChanged(() => LockScreen);
                }
            }
        }

        public LockScreenAlbumType LockScreenAlbumType
        {
            get { return LockScreen != null ? LockScreen.AlbumType : LockScreenAlbumType.FriendPhotos; }
        }

        public bool LockScreenEnabled
        {
            // True only while this app is the current lock screen provider.
            get { return LockScreenManager.IsProvidedByCurrentApplication; }
        }

        public string SelectedAlbumType
        {
            get
            {
                // The getter also writes: a stored None is replaced by FriendPhotos before its
                // text is returned.
                if (LockScreen.AlbumType == LockScreenAlbumType.None)
                {
                    LockScreen.AlbumType = LockScreenAlbumType.FriendPhotos;
                    return albumTypesInternal[LockScreenAlbumType.FriendPhotos];
                }

                return albumTypesInternal[LockScreen.AlbumType];
            }
            set
            {
                // Finds the type by its display string; an unmatched string yields a default pair
                // whose Key is the enum's zero value.
                KeyValuePair<LockScreenAlbumType, string> newType = albumTypesInternal.Where(item => item.Value == value).FirstOrDefault();
                LockScreen.AlbumType = newType.Key;

                // The synthetic "Selected" event makes UpdateAllAlbumsSelectedState raise
                // AllAlbumsSelected; the album list and the custom-album panel are refreshed after
                // it.
                UpdateAllAlbumsSelectedState(this, new PropertyChangedEventArgs("Selected"));
                RaisePropertyChanged("Albums");
                RaisePropertyChanged("AlbumVisibility");
            }
        }

        public RelayCommand SetLockScreenCommand { get; private set; }

        protected bool AllPhotos
        {
            get { return LockScreen.AlbumType == LockScreenAlbumType.FriendPhotos; }
        }

        protected bool IsCustomAlbums
        {
            get { return LockScreen.AlbumType == LockScreenAlbumType.CustomAlbums; }
        }

        /// <summary>
        /// Set by Load and awaited by Save, so Load must run first; a null task makes the await
        /// throw, which Save catches and logs.
        /// </summary>
        public Task AlbumLoadTask { get; set; }

        public override void Load(bool isRefresh)
        {
            LockScreen = repository.Load();

            RaisePropertyChanged(() => IsFullScreenImage);
            RaisePropertyChanged(() => LockScreenEnabled);

            // These snapshots let Save detect whether the album type or the layout changed after
            // loading.
            originalAlbumType = LockScreen.AlbumType;
            originalImageIsFullScreen = LockScreen.IsFullScreenImage;

            AlbumLoadTask = albumListVm.LoadAsync(isRefresh);
        }

        public async Task NavigateToPhoneSettingsScreen()
        {
            await Save();

            // Settings open only after a save that reached its end; a failed save stays on this
            // screen.
            if (!lastSaveSucceeded)
                return;

            await Launcher.LaunchUriAsync(new Uri("ms-settings-lock:"));
        }
		
		public async Task Save()
        {
            // Reset first so that any exception leaves the flag false.
            lastSaveSucceeded = false;
            try
            {
                IsLoading = true;

                // Changing the layout or the album type, e.g. full screen to collage, discards the
                // paths of images generated for the old settings.
                if (originalImageIsFullScreen != LockScreen.IsFullScreenImage || originalAlbumType != LockScreen.AlbumType)
                    LockScreen.GeneratedImageLocalPaths = new List<String>();

                await AlbumLoadTask;
                // Rebuilt after the load completes so the saved list reflects the full album set.
                CreateLockScreenAlbums();

                repository.Save(LockScreen);
                await LockScreenAgentHelper.StartAgent(true, true, true);
                lastSaveSucceeded = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }

            // Reached after success or a caught failure, so the loading state is cleared either
            // way.
            IsLoading = false;
        }

        private List<Album> SafeSetOfAlbums()
        {
            if (albumListVm != null && albumListVm.Albums != null)
            {
                // Selected albums sort first (true precedes false in descending order) and at most
                // 20 are kept; with 30 albums and 3 selected, the result is those 3 plus the first
                // 17 others in their original order, since OrderByDescending is stable.
                return albumListVm.Albums.OrderByDescending(x => x != null && Albums != null && Albums.Any(s => s != null && s.Selected && s.Id == x.FqlAid)).Take(20).ToList();
            }

            return new List<Album>();
        }

        private void AlbumVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a replaced album list triggers a rebuild; other property changes are ignored.
            if (e.PropertyName == "Albums")
            {
                CreateLockScreenAlbums();
            }
        }

        private void CreateLockScreenAlbums()
        {
            List<Album> mostRecentAlbums = SafeSetOfAlbums();

            var albums = new List<LockScreenAlbum>();

            foreach (Album album in mostRecentAlbums)
            {
                // Albums with no photos are left out of the choices.
                if (album != null && album.Count > 0)
                {
                    var lsAlbum = new LockScreenAlbum {Id = album.FqlAid, Name = album.Name};

                    LockScreenAlbum savedAlbum = Albums.FirstOrDefault(a => a.Id == album.FqlAid);
                    // A previous selection is kept by id; a new album starts selected only for the
                    // FriendPhotos and LockScreenAllAlbums types.
                    lsAlbum.Selected = savedAlbum != null ? savedAlbum.Selected : (LockScreenAlbumType == LockScreenAlbumType.FriendPhotos || LockScreenAlbumType == LockScreenAlbumType.LockScreenAllAlbums);
                    // Toggling any single album then refreshes AllAlbumsSelected.
                    lsAlbum.PropertyChanged += UpdateAllAlbumsSelectedState;

                    albums.Add(lsAlbum);
                }
            }

            // Assigning through the property raises the LockScreen and Albums notifications.
            Albums = new List<LockScreenAlbum>(albums);
        }

        private async Task HandleLockScreenCommand()
        {
            // When this app already provides the lock screen, save and open settings; otherwise
            // ask for access and then refresh LockScreenEnabled to reflect the answer.
            if (LockScreenEnabled)
                await NavigateToPhoneSettingsScreen();
            else
            {
                await LockScreenManager.RequestAccessAsync();
                RaisePropertyChanged(() => LockScreenEnabled);
            }
        }

        private void UpdateAllAlbumsSelectedState(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Selected")
                RaisePropertyChanged(() => AllAlbumsSelected);
        }

        public override void UnwireEventHandlers()
        {
        }

        #region Members

        private LockScreen lockScreen;
        private LockScreenAlbumType originalAlbumType;
        private bool originalImageIsFullScreen;
        private bool lastSaveSucceeded;

        #endregion
    }
}
