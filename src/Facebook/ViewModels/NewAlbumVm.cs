/*
 * Backs a page for creating or editing a photo album: it holds the bound fields, builds the
 * request arguments and posts them through FacebookData.Current. Creating posts to the signed-in
 * user's albums and may add the privacy choice from PrivacyVm, while updating posts to the album's
 * own id without privacy. On success each completion handler clears the in-memory and
 * isolated-storage caches for the user's albums and photos. It then reports the outcome on the UI
 * dispatcher. Privacy is offered only for a new album owned by the signed-in user, checked both at
 * construction and when a request is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Facebook.Api;
using Facebook.Extensions;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;

namespace Facebook.ViewModels
{
    public class NewAlbumVm : ViewModelBase
    {
        private bool isExistingAlbum;
        private string albumId = string.Empty;
        private string description = string.Empty;
        private string name = string.Empty;
        private string placeId = string.Empty;
        private string placeName = string.Empty;

        public NewAlbumVm()
        {
            // PrivacyVm is created and loaded only when privacy can be set at construction time;
            // otherwise it stays null.
            if (CanChangePrivacy)
            {
                if (PrivacyVm == null)
                {
                    PrivacyVm = new PrivacySettingsVm();
                }

                PrivacyVm.UserId = CurrentUser.UserId;
                PrivacyVm.Load(false);
            }
        }

        public string AlbumId
        {
            get
            {
                return albumId;
            }

            set
            {
                albumId = value; RaisePropertyChanged(() => AlbumId);
            }
        }

        public bool CanChangePrivacy
        {
            get
            {
                // True only for a new album that belongs to the signed-in user; both the
                // constructor and AddPrivacy gate on it.
                var result = !IsExistingAlbum && CurrentUser.UserId == LoggedInUserId;
                return result;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value; RaisePropertyChanged(() => Description);
            }
        }

        public bool IsExistingAlbum
        {
            get
            {
                return isExistingAlbum;
            }

            set
            {
                // Raises a change for CanChangePrivacy, the value that depends on this flag.
                isExistingAlbum = value; RaisePropertyChanged(() => CanChangePrivacy);
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value; RaisePropertyChanged(() => Name);
            }
        }

        public string PageTitle
        {
            get
            {
                // Reads the field set through AlbumId or UpdateAlbum: any non-empty id titles the
                // page as an edit.
                if (!string.IsNullOrEmpty(albumId))
                {
                    return StringLibrary.LabelEditAlbum;
                }
                else
                {
                    return StringLibrary.LabelNewAlbum;
                }
            }
        }

        public string PlaceId
        {
            get
            {
                return placeId;
            }

            set
            {
                placeId = value; RaisePropertyChanged(() => PlaceId);
            }
        }

        public string PlaceName
        {
            get
            {
                return placeName;
            }

            set
            {
                // TakenAtLabel depends on PlaceName, so both changes are announced.
                placeName = value; RaisePropertyChanged(() => PlaceName); RaisePropertyChanged(() => TakenAtLabel);
            }
        }

        public PrivacySettingsVm PrivacyVm { get; set; }

        public string TakenAtLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(PlaceName))
                {
                    return StringLibrary.LabelTakenAt;
                }

                return string.Empty;
            }
        }

        public void CreateNewAlbum(string name, string description, string location, Action<bool, bool, string> onCompleted)
        {
            // An empty or null name ends the call with no request and no callback.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Line endings are normalised to single newlines, and CR LF is replaced first so it
            // becomes one newline rather than two; for example a, CR LF, b, CR, c becomes a, LF,
            // b, LF, c.
            var args = new Dictionary<string, string>
            {
                { "name", name },
                { "description", description.Replace("\r\n", "\n").Replace("\r", "\n") }, 
                { "location", location }
            };

            // Adds a privacy entry only when privacy is allowed and a non-empty JSON value exists.
            AddPrivacy(args);

            // Throw it over to the service handling the call and move on.
            FacebookData.Current.Post<Album>(LoggedInUserId + "/albums", args, (a, e, h) => OnAlbumCreated(a, e, h, onCompleted));
        }

        public void UpdateAlbum(string id, string name, string description, string location, Action<bool, bool> onCompleted)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Stored before posting because OnAlbumUpdated builds this album's cache key from the
            // field.
            AlbumId = id;

            var args = new Dictionary<string, string>
            {
                { "name", name },
                { "description", description.Replace("\r\n", "\n").Replace("\r", "\n") }, 
                { "location", location }
            };

            // Only name, description and location are sent, so an update never carries privacy.
            FacebookData.Current.Post<BooleanResponse>("/" + id, args, (r, e, h) => OnAlbumUpdated(r, e, h, onCompleted));
        }

        /// <summary>
        /// Add privacy in query string.
        /// </summary>
        /// <param name="args">The arguments.</param>
        private void AddPrivacy(Dictionary<string, string> args)
        {
            if (!CanChangePrivacy)
            {
                return;
            }

            // Add privacy to params body.
            var selectedPrivacy = PrivacyVm.SelectedPrivacy;
            // No selection or an empty JSON string leaves the arguments without a privacy key.
            if (selectedPrivacy != null)
            {
                var privacy = selectedPrivacy.GetJsonString();
                if (!string.IsNullOrEmpty(privacy))
                {
                    args.Add("privacy", privacy);
                }
            }
        }

        private void OnAlbumCreated(Album album, Exception error, bool handledError, Action<bool, bool, string> onNewAlbumCompleted)
        {
            if (error == null)
            {
                try
                {
                    // The user's cached album and photo lists are dropped from memory and from
                    // isolated storage, so the next load fetches the new album.
                    Cache.Current.Invalidate(string.Format("Albums_{0}", LoggedInUserId));
                    Cache.Current.Invalidate(string.Format("PhotosForUser_{0}", LoggedInUserId));

                    IsoStorageFileExtensions.DeleteCache(string.Format("Albums_{0}", LoggedInUserId), LoggedInUserId);
                    IsoStorageFileExtensions.DeleteCache(string.Format("PhotosForUser_{0}", LoggedInUserId), LoggedInUserId);

                    if (onNewAlbumCompleted != null)
                    {
                        // The callback is queued on the UI dispatcher, so it runs after this
                        // handler returns; it receives the new album's id.
                        Deployment.Current.Dispatcher.BeginInvoke(() => onNewAlbumCompleted(true, handledError, album.AlbumId));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while clearing caches or reading the id is logged and reported
                    // as a failure with an empty id.
                    Log.Write(string.Format("{0}", ex));
                    if (onNewAlbumCompleted != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => onNewAlbumCompleted(false, handledError, string.Empty));
                    }
                }
            }
            else
            {
                if (onNewAlbumCompleted != null)
                {
                    // handledError is passed through unchanged in both success and failure
                    // reports.
                    Deployment.Current.Dispatcher.BeginInvoke(() => onNewAlbumCompleted(false, handledError, string.Empty));
                }
            }
        }

        private void OnAlbumUpdated(BooleanResponse success, Exception error, bool handledError, Action<bool, bool> onAlbumCompleted)
        {
            // Success needs no error and a true result; the error check comes first, so Result is
            // read only when no error was reported.
            if (error == null && success.Result == true)
            {
                // Cache clearing sits inside this check, so it runs only when a callback was
                // supplied.
                if (onAlbumCompleted != null)
                {
                    Cache.Current.Invalidate(string.Format("Albums_{0}", LoggedInUserId));
                    // Also drops the cached view of this specific album, keyed by the id that
                    // UpdateAlbum stored.
                    Cache.Current.Invalidate(AlbumPageVm.GetCacheKeyForAlbum(albumId, LoggedInUserId, null, null));
                    Cache.Current.Invalidate(string.Format("PhotosForUser_{0}", LoggedInUserId));

                    IsoStorageFileExtensions.DeleteCache(string.Format("Albums_{0}", LoggedInUserId), LoggedInUserId);
                    IsoStorageFileExtensions.DeleteCache(string.Format("PhotosForUser_{0}", LoggedInUserId), LoggedInUserId);

                    Deployment.Current.Dispatcher.BeginInvoke(() => onAlbumCompleted(true, handledError));
                }
            }
            else
            {
                if (onAlbumCompleted != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => onAlbumCompleted(false, handledError));
                }
            }
        }

        public override void UnwireEventHandlers()
        {

        }
    }
}
