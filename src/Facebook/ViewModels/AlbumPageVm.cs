/*
 * Loads photos for one page: an album by id, photos found by photo id or link, photos a user is
 * tagged in, or group or page photos. Results are cached under a key built from those ids and
 * shown three ways: the full list, the visible page and rows of three. CommonLoad chooses cache or
 * network, and RunQuery routes results through UpdateAlbum or UpdatePhotosOfX into UpdatePhotos,
 * which also picks the cover photo. NextPage then extends the visible page and rows from
 * fullPhotoList, using _lastLimit as its position. Publish uploads pictures one at a time, each
 * completion starting the next, then clears related caches and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Facebook.Api;
using Facebook.Common.Instrumentation;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;

namespace Facebook.ViewModels
{
    /// <summary>
    /// The three progress properties below do not raise PropertyChanged; each setter ignores an
    /// unchanged value and otherwise asks FacebookData.Current to refresh the shared progress bar.
    /// </summary>
    public class AlbumPageVm : LoadableViewModel, IUploadable
    {
        /// <summary>
        /// Total upload steps, set by Publish to the picture count plus one; for 3 pictures this is
        /// 4.
        /// </summary>
        private double _steps;
        /// <summary>
        /// Raised by one per successful upload, so after 3 pictures it reads 3 of 4.
        /// </summary>
        private double _stepsCompleted;
        /// <summary>
        /// Used both as the number of photos Photos grows by per page and as the number of photos
        /// UpdateGroupedPhotos turns into rows per call when paging, which is 8 rows of three.
        /// </summary>
        private const int PageSize = 24;
        private bool _hasMore;
        private string _noPhotosMessage;
        private Album _album;
        /// <summary>
        /// Every photo from the last load or cache entry; Photos shows a prefix of it when paging
        /// is on, and NextPage reads its next page from here.
        /// </summary>
        private List<Photo> fullPhotoList = new List<Photo>();
        private ObservableCollection<Photo> _photos;
        private ObservableCollection<List<Photo>> _groupedPhotos;
        /// <summary>
        /// Count of photos already shown when paging; reset to PageSize before each load, passed to
        /// UpdateGroupedPhotos as the next start index by NextPage, then advanced by PageSize.
        /// </summary>
        private int _lastLimit;
        private bool _postingPhoto;
        private Photo _photosListTeaser;
        /// <summary>
        /// The batch being uploaded; each item's Posted flag marks progress, so OnPhotoPosted can
        /// find the next unposted item from the same sequence.
        /// </summary>
        private IEnumerable<PictureInfo> _picturesToPost;
        private bool _isUploading;

        ~AlbumPageVm()
        {
        }

        public bool IsUploading
        {
            get { return _isUploading; }
            set
            {
                if (value == _isUploading) return;
                _isUploading = value;
                FacebookData.Current.UpdateProgressBar();
            }
        }

        public double Steps
        {
            get { return _steps; }
            set
            {
                if (value == _steps) return;
                _steps = value;
                FacebookData.Current.UpdateProgressBar();
            }
        }

        public double StepsCompleted
        {
            get { return _stepsCompleted; }
            set
            {
                if (value == _stepsCompleted) return;
                _stepsCompleted = value;
                FacebookData.Current.UpdateProgressBar();
            }
        }

        public string AlbumId { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string PageId { get; set; }
        /// <summary>
        /// When false, UpdatePhotos shows every photo at once; when true, only the first
        /// _lastLimit, with the rest reached through NextPage.
        /// </summary>
        public bool UsePhotoPaging { private get; set; }
        public string PhotoId { private get; set; }
        /// <summary>
        /// On the callback path of RunQuery this selects the tagged or group photos query instead
        /// of the album multiquery.
        /// </summary>
        public bool IsTagAlbum { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Derived from Album, which is why the Album setter also raises a change for this
        /// property.
        /// </summary>
        public string TakenAtLabel
        {
            get
            {
                return (Album != null && !string.IsNullOrEmpty(Album.Location))
                           ? StringLibrary.LabelTakenAt
                           : string.Empty;
            }
        }

        /// <summary>
        /// A non-null album clears Status, which removes the loading message set by
        /// SetupRefreshState.
        /// </summary>
        public Album Album
        {
            get { return _album; }
            set
            {
                if (value == _album) return;
                _album = value;
                if (_album != null)
                {
                    Status = String.Empty;
                }
                RaisePropertyChanged(() => Album);
                RaisePropertyChanged(() => TakenAtLabel);
            }
        }

        public ObservableCollection<Photo> Photos
        {
            get { return _photos; }
            set
            {
                if (value == _photos)
                {
                    return;
                }
                _photos = value;
                if (_photos != null)
                {
                    Status = String.Empty;
                }
                RaisePropertyChanged(() => Photos);
            }
        }

        public ObservableCollection<List<Photo>> GroupedPhotos
        {
            get { return _groupedPhotos; }
            set
            {
                if (value == _groupedPhotos)
                {
                    return;
                }
                _groupedPhotos = value;
                RaisePropertyChanged(() => GroupedPhotos);
            }
        }

        public bool HasMore
        {
            get { return _hasMore; }
            set
            {
                if (value == _hasMore) return;
                _hasMore = value;
                RaisePropertyChanged(() => HasMore);
            }
        }

        public string NoPhotosMessage
        {
            get { return _noPhotosMessage; }
            set
            {
                if (value == _noPhotosMessage) return;
                _noPhotosMessage = value;
                RaisePropertyChanged(() => NoPhotosMessage);
                RaisePropertyChanged(() => NoPhotosVisibility);
            }
        }

        /// <summary>
        /// Computed from _noPhotosMessage, so the NoPhotosMessage setter raises changes for both
        /// properties.
        /// </summary>
        public Visibility NoPhotosVisibility
        {
            get { return !string.IsNullOrEmpty(_noPhotosMessage) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Used only as the last fallback query in GetQueries; it is not part of the cache key.
        /// </summary>
        private string PhotoLink { get; set; }

        /// <summary>
        /// The cover photo chosen by UpdatePhotos, or null when there are no photos.
        /// </summary>
        private Photo PhotosListTeaser
        {
            get { return _photosListTeaser; }
            set
            {
                if (_photosListTeaser == value) return;
                _photosListTeaser = value;
                RaisePropertyChanged(() => PhotosListTeaser);
            }
        }

        /// <summary>
        /// Null parts become empty strings, so ("a1", "u1") gives "Album_a1_u1__".
        /// </summary>
        public static string GetCacheKeyForAlbum(string albumId, string userId, string photoId = null, string photoLink = null)
        {
            return String.Format("Album_{0}_{1}_{2}_{3}", albumId ?? string.Empty, userId ?? string.Empty, photoId ?? string.Empty, photoLink ?? string.Empty);
        }

        /// <summary>
        /// Group keys use the album format, so a group id and an album id with the same value and
        /// user give the same key.
        /// </summary>
        public static string GetCacheKeyForGroupPhotos(string groupId, string userId, string photoId = null, string photoLink = null)
        {
            return GetCacheKeyForAlbum(groupId, userId, photoId, photoLink);
        }

        /// <summary>
        /// Returns false only when an exception is thrown; it returns true whether or not the album
        /// exists. The load uses the callback path, so true does not mean the data has arrived.
        /// </summary>
        public async Task<bool> CheckAlbumExistsAndLoad()
        {
            try
            {
                if (await DoesAlbumExist(LoggedInUserId, AlbumId)) 
                    await CommonLoad(false);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds out if the user is able to retrieve the album.
        /// This allows us to check if a privacy setting allows the app to make the call.
        /// </summary>
        /// <param name="userId">The user id of the user owning the album.</param>
        /// <param name="albumId">The album id.</param>
        /// <returns></returns>
        private async Task<bool> DoesAlbumExist(string userId, string albumId)
        {
            // A query for the album, used only to test whether the logged-in user can see it.
            var q = FqlQueries.AlbumExist(userId, albumId);
            var res = await FacebookData.Current.Query<List<Album>>(q);

            // A null reply counts as existing and does not block the load; only an empty list
            // means the album is not visible.
            return res == null || res.Any();
        }

        /// <summary>
        /// AwaitResult is set true before the awaited multiquery and false if it throws or its
        /// results fail to parse. On a cache hit it keeps its earlier value, which starts false.
        /// </summary>
        public async Task<bool> LoadAsync(bool isRefresh)
        {
            await CommonLoad(isRefresh, true);
            return AwaitResult;
        }

        /// <summary>
        /// Not awaited; results arrive later through the UpdateAlbum or UpdatePhotosOfX callbacks.
        /// </summary>
        public override void Load(bool isRefresh)
        {
            CommonLoad(isRefresh, false);
        }

        private async Task CommonLoad(bool isRefresh, bool isAwait = false)
        {
            // IsLoading is set in SetupRefreshState and cleared when results or an error arrive,
            // so overlapping loads return at once.
            if (IsLoading) return;

            object obj;
            // The cache is checked even on refresh, but its entry is used only when not
            // refreshing.
            var res = Cache.Current.TryGet(GetCacheKey(), out obj);
            var c = obj as CachedAlbum;

            if (isRefresh || !res)
            {
                SetupRefreshState();

                if (isAwait)
                {
                    await RunQuery(true);
                }
                else
                {
                    RunQuery(false);
                }
            }
            else
            {
                // only fetch cached data if we don't have data displayed already
                if (Photos != null && fullPhotoList != null)
                {
                    // Only the photo count is compared, so a cached list the same length as the
                    // one shown is treated as already displayed.
                    if (c != null && c.Photos != null && fullPhotoList.Count == c.Photos.Count)
                    {
                        return;
                    }
                }

                // A missing entry, or one that is not a CachedAlbum, leaves the page as it is.
                if (c == null) return;
                _lastLimit = PageSize; // reset here, because UpdatePhotos already uses it
                UserId = c.UserId;
                Album = c.Album;
                UpdatePhotos(c.Photos);
                NotifyLoadComplete(true);
            }
            // On the callback path this runs before the results arrive; UpdateAlbum stops the same
            // scenario again when they do.
            PerformanceTimer.StopTimingScenario(TimerScenario.FacebookAlbum);
        }

        /// <summary>
        /// Order matters here: assigning Photos clears Status, so the loading message must be set
        /// after it or it would be wiped at once.
        /// </summary>
        private void SetupRefreshState()
        {
            _lastLimit = PageSize;
            Photos = new ObservableCollection<Photo>();
            GroupedPhotos = new ObservableCollection<List<Photo>>();
            Status = StringLibrary.MessageLoading;
            IsLoading = true;
            NoPhotosMessage = string.Empty;
            Album = null;
            HasMore = false;
        }

        private bool AwaitResult { get; set; }

        /// <summary>
        /// The awaited path always runs the multiquery, even for tag albums; only the callback path
        /// chooses among the tag, group and page queries.
        /// </summary>
        private async Task RunQuery(bool awaitTheCall)
        {
            try
            {
                if (awaitTheCall)
                {
                    AwaitResult = true;
                    var data = await FacebookData.Current.Multiquery(GetQueries());
                    UpdateAlbum(data, null);
                }
                else
                {
                    if (IsTagAlbum)
                    {
                        if (UserId != null)
                        {
                            // Photos of the user, when a user id is set.
                            FacebookData.Current.Query<List<Photo>>(FqlQueries.GetPhotosOfX(UserId), UpdatePhotosOfX);
                        }
                        else if (GroupId != null)
                        {
                            FacebookData.Current.Query<List<Photo>>(FqlQueries.GetPhotosForGroup(GroupId), UpdatePhotosOfX);
                        }
                        else
                        {
                            // With neither a user nor a group, PageId is passed to the group
                            // photos query.
                            FacebookData.Current.Query<List<Photo>>(FqlQueries.GetPhotosForGroup(PageId), UpdatePhotosOfX);
                        }
                    }
                    else
                    {
                        FacebookData.Current.Multiquery(GetQueries(), UpdateAlbum);
                    }
                }
            }
            catch(Exception ex)
            {
                // A thrown exception is routed through UpdateAlbum, so it is logged, IsLoading is
                // cleared and DataLoadFailed is set, as on other failures.
                UpdateAlbum(null, ex);
                AwaitResult = false;
                NotifyLoadComplete(false);
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        /// <summary>
        /// With 60 photos and paging on, the first load shows 24 and _lastLimit is 24. This call
        /// adds photos 24 to 47, builds rows from the same range of fullPhotoList in that list's
        /// order, and sets _lastLimit to 48. The next call adds 12 photos, and HasMore turns false
        /// in the AddRange callback.
        /// </summary>
        public void NextPage()
        {
            Photos.AddRange(fullPhotoList.Skip(Photos.Count).Take(PageSize), () => { HasMore = Photos.Count < fullPhotoList.Count; });
            UpdateGroupedPhotos(fullPhotoList, _lastLimit);
            _lastLimit += PageSize;
        }

        /// <summary>
        /// Publish the list of photos, that will keep getting invoked until the list is all posted.
        /// </summary>
        /// <param name="pictures">The photos to post.</param>
        /// <param name="onComplete">The method to call after the entire call completes, its boolean 1st parameter tells you of success.</param>
        public void Publish(IEnumerable<PictureInfo> pictures, Action<bool, bool> onComplete)
        {
            // The same items are read again by OnPhotoPosted, which chains the uploads through
            // their Posted flags.
            _picturesToPost = pictures;

            // Determine how many steps will be required to post all the photos
            Steps = _picturesToPost.Count() + 1;

            // Make the progress bar on the chrome appear
            FacebookData.Current.UpdateProgressBar();

            var next = _picturesToPost.FirstOrDefault();
            if (next != null)
            {
                PublishOnePhoto(next, onComplete);
            }
        }

        /// <summary>
        /// Post one picture to Facebook.
        /// </summary>
        /// <param name="picture">The image to post.</param>
        /// <param name="onComplete">The method to call after the entire call completes, its boolean 1st parameter tells you of success.</param>
        public void PublishOnePhoto(PictureInfo picture, Action<bool, bool> onComplete)
        {
            // A null caption is sent as an empty message; CRLF and lone CR line endings become LF.
            var values = new Dictionary<string, string>
                {
                    {
                        "message", picture.Caption == null
                                       ? string.Empty
                                       : picture.Caption.Replace("\r\n", "\n").Replace("\r", "\n")
                    }
                };
            var graphId = string.Empty;

            // An uploaded photo goes to the loaded album if there is one, otherwise to the group.
            // With neither, graphId stays empty and the path becomes "/photos".
            if (Album != null)
            {
                values.Add("aid", Album.AlbumId);
                graphId = Album.AlbumId;
            }
            else if (GroupId != null)
            {
                values.Add("gid", GroupId);
                graphId = GroupId;
            }

            // For album "123" the path is "123/photos".
            graphId = string.Format(CultureInfo.InvariantCulture, "{0}/photos", graphId);

            // Each call sends a single file, this picture's bytes, as JPEG.
            var files = new Queue<byte[]>(new[] { picture.Bytes });

            // The callback carries onComplete and the picture so OnPhotoPosted can mark this
            // picture posted and start the next.
            FacebookData.Current.UploadFile<Photo>(graphId, values, files, "image/jpeg",
                                (p, e, h) => OnPhotoPosted(p, e, h, onComplete, picture));
        }

        /// <summary>
        /// Delete this album.
        /// </summary>
        /// <param name="deleteComplete">The callback to notify when done.</param>
        public void DeleteAlbum(Action<bool, bool> deleteComplete)
        {
            // Uses the AlbumId property, not the loaded Album.
            FacebookData.Current.Delete<BooleanResponse>(AlbumId, (r, e, h) => DeleteAlbumComplete(r, e, h, deleteComplete));
        }

        /// <summary>
        /// Delete the photo.
        /// </summary>
        /// <param name="photo">The photo to delete.</param>
        /// <param name="deleteComplete">The callback to notify when done.</param>
        public void DeletePhoto(Photo photo, Action<bool, bool> deleteComplete)
        {
            // DeletePhotoComplete receives the photo so it can remove it from Photos on success.
            FacebookData.Current.Delete<BooleanResponse>(photo.PhotoId, (r, e, h) => DeletePhotoComplete(photo, r, e, h, deleteComplete));
        }

        /* Retrieve the appropriate list of queries to perform based on the Id given to us */

        private List<FqlMultiQueryInfo> GetQueries()
        {
            // Precedence is AlbumId, then PhotoId, then GroupId, which yields no query list, then
            // the photo link. UpdateAlbum reads the results as albums, photos, users and pages, in
            // that order.
            if (!string.IsNullOrEmpty(AlbumId))
            {
                return FqlQueries.GetPhotosByAlbumGraphId(UserId, AlbumId);
            }
            if (!string.IsNullOrEmpty(PhotoId))
            {
                return FqlQueries.GetPhotosByPhotoId(PhotoId);
            }
            if (!string.IsNullOrEmpty(GroupId))
            {
                return null;
            }
            return FqlQueries.GetPhotosByPhotoLink(UserId, PhotoLink);
        }

        /* Retrieve the correct Cache key to use for this photo album */

        private string GetCacheKey()
        {
            // Keys follow the same precedence as GetQueries. With no AlbumId, user "u1" and photo
            // "p9", the key is "Album__u1_p9_".
            if (!string.IsNullOrEmpty(AlbumId))
            {
                return GetCacheKeyForAlbum(AlbumId, UserId ?? string.Empty);
            }
            if (!string.IsNullOrEmpty(PhotoId))
            {
                return GetCacheKeyForAlbum(AlbumId, UserId ?? string.Empty, PhotoId);
            }
            // Page photos use PageId in the album format, and group photos use GroupId.
            return String.IsNullOrEmpty(GroupId) ? GetCacheKeyForAlbum(PageId, UserId) : GetCacheKeyForGroupPhotos(GroupId, UserId);
        }

        /* Update to show the album information and the associated photos */

        private void UpdateAlbum(List<object> results, Exception error)
        {
            // Cleared first so a new load can start even if parsing the results fails.
            IsLoading = false;
            if (error == null)
            {
                try
                {
                    var albums = (List<Album>)results[0];
                    var photos = (List<Photo>)results[1];
                    var users = (List<User>)results[2];
                    var pages = (List<Page>)results[3];

                    if (!albums.Any() && !photos.Any())
                    {
                        // we can't tell what the problem is here, because attempting to get a photo with a link you don't have permission to see returns the same as attempting to get a photo with a link that doesn't exist.
                        Status = StringLibrary.MessageUnableToLoadPhoto;
                    }
                    else
                    {
                        if (albums.Any())
                        {
                            var album = albums[0];
                            // The owner comes from the first user, or else the first page. With
                            // both lists empty, indexing pages throws and the catch below reports
                            // failure.
                            album.Owner = users.Any()
                                              ? new IdNamePair { Id = users[0].UserId, Name = users[0].Name }
                                              : new IdNamePair { Id = pages[0].Id, Name = pages[0].Name };
                            // UserId becomes the album owner's id before the cache key is
                            // computed, so the upload and delete paths use the same key.
                            UserId = album.FqlOwner;
                            // Only results containing an album are cached here; photo-only results
                            // are shown but not cached.
                            Cache.Current.Set(GetCacheKey(), new CachedAlbum
                                                 {
                                                     UserId = album.FqlOwner,
                                                     Album = album,
                                                     Photos = photos
                                                 });
                            Album = album;
                        }
                        UpdatePhotos(photos);
                    }
                    // An empty result still completes successfully, with the unable-to-load
                    // message in Status.
                    NotifyLoadComplete(true);
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    DataLoadFailed = true;
                    AwaitResult = false;
                    NotifyLoadComplete(false);
                }
            }
            else
            {
                Log.Write(error.ToString());
                DataLoadFailed = true;
                NotifyLoadComplete(false);
            }
            PerformanceTimer.StopTimingScenario(TimerScenario.FacebookAlbum);
        }

        /* Update to show the full list of all the photos the user has been tagged in */

        private void UpdatePhotosOfX(List<Photo> results, Exception error)
        {
            // Cleared before handling the reply, so a failure does not block later loads.
            IsLoading = false;
            if (error == null)
            {
                try
                {
                    // Tagged and group photos are cached with no album, so a cache hit restores
                    // Album as null.
                    Cache.Current.Set(GetCacheKey(), new CachedAlbum
                                       {
                                           UserId = UserId,
                                           Album = null,
                                           Photos = results
                                       });
                    UpdatePhotos(results);
                    NotifyLoadComplete(true);
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    DataLoadFailed = true;
                    NotifyLoadComplete(false);
                }
            }
            else
            {
                Log.Write(error.ToString());
                DataLoadFailed = true;
                NotifyLoadComplete(false);
            }
        }

        /* Update the display of the photos */

        private void UpdatePhotos(List<Photo> photos)
        {
            // The list is stored by reference rather than copied, and NextPage pages through it.
            fullPhotoList = photos;

            // On a fresh load _lastLimit is PageSize, so paging shows the first 24.
            var toDisplay = UsePhotoPaging ? photos.Take(_lastLimit).ToList() : photos;
            
            // Assigning a non-null collection also clears Status.
            Photos = toDisplay.ToObservableCollection();
            GroupedPhotos = new ObservableCollection<List<Photo>>();
            if (toDisplay.Any())
            {
                HasMore = toDisplay.Count < photos.Count;
                NoPhotosMessage = string.Empty;

                // The cover must have an aspect ratio strictly between 1.3 and 2, and the newest
                // such photo wins. A ratio of 1.5 qualifies and 1.3 does not.
                var normalAspectRatioPhotos = Photos.Where(p => p.AspectRatio > 1.3M && p.AspectRatio < 2).OrderByDescending(p => p.CreatedTime).ToList();
                if (normalAspectRatioPhotos.Any())
                {
                    PhotosListTeaser = normalAspectRatioPhotos.FirstOrDefault();
                }
                else
                {
                    // none of the photos in this album fit our aspect ratio requirements, just take something at random - maybe there's a small panorama somewhere, in there.
                    PhotosListTeaser = Photos.Skip(new Random().Next(Photos.Count-1)).FirstOrDefault();
                }
                
                // Normal albums are grouped oldest first and others newest first; when paging, only
                // the first PageSize photos of that order become rows here.
                if (Album != null && Album.Type == "normal")
                {
                    UpdateGroupedPhotos(Photos.OrderBy(x => x.CreatedTime).ToList(), 0);
                }
                else
                {
                    UpdateGroupedPhotos(Photos.OrderByDescending(x => x.CreatedTime).ToList(), 0);
                }
            }
            else
            {
                PhotosListTeaser = null;
                HasMore = false;
                NoPhotosMessage = StringLibrary.MessageNoPhotos;
            }
        }

        /* Update the display of the grouped photos */

        private void UpdateGroupedPhotos(List<Photo> photos, int startIndex)
        {
            // When paging, rows cover photos from startIndex up to min(startIndex + 24, count), three
            // per row, and the last row may be shorter. With 26 photos, start 0 gives 8 full rows and
            // start 24 gives one row of two. Without paging, every photo becomes a row.
            var upperBoundary = UsePhotoPaging ? Math.Min(startIndex + PageSize, photos.Count) : photos.Count;

            // The rows are built on the dispatcher thread. GroupedPhotos is read when the work
            // runs, so rows go into whichever collection is current then.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    for (var i = startIndex; i < upperBoundary; i += 3)
                    {
                        var group = new List<Photo>();
                        for (var j = i; j < (Math.Min(i + 3, upperBoundary)); ++j)
                        {
                            group.Add(photos[j]);
                        }
                        GroupedPhotos.Add(group);
                    }
                });        
        }

        private void OnPhotoPosted(Photo photo, Exception error, bool handledError, Action<bool, bool> onComplete, PictureInfo picture)
        {
            _postingPhoto = false;

            // On error the chain stops: the remaining items stay unposted and onComplete reports
            // failure.
            if (error == null)
            {
                try
                {
                    // see if we have more photos to post, and if so upload them now
                    picture.Posted = true;
                    StepsCompleted += 1;

                    // While unposted items remain, this returns after starting the next upload, so
                    // the cache clearing and reload below happen only after the last picture.
                    if (_picturesToPost.Any(x => !x.Posted))
                    {
                        var next = _picturesToPost.Where(x => !x.Posted).FirstOrDefault();

                        if (next != null) 
                            PublishOnePhoto(next, onComplete);

                        return;
                    }

                    // Drops the user's photo and album lists from isolated storage and memory,
                    // plus this album's entry, so Load(true) and other pages fetch the new photos.
                    Extensions.IsoStorageFileExtensions.DeleteCache(string.Format("PhotosForUser_{0}", LoggedInUserId), LoggedInUserId);
                    Cache.Current.Invalidate(String.Format("PhotosForUser_{0}", UserId));
                    Extensions.IsoStorageFileExtensions.DeleteCache(String.Format("Albums_{0}", LoggedInUserId), LoggedInUserId);
                    Cache.Current.Invalidate(String.Format("Albums_{0}", LoggedInUserId));
                    Cache.Current.Invalidate(GetCacheKey());
                    _picturesToPost = null;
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
                if (onComplete != null)
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }

        private void DeleteAlbumComplete(BooleanResponse result, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            // Success needs no error, a non-null response and a true Result; anything else reports
            // failure.
            if (error == null && result != null && result.Result)
            {
                try
                {
                    // The user's photo list and album list caches are cleared after deleting an album.
                    Extensions.IsoStorageFileExtensions.DeleteCache(string.Format("PhotosForUser_{0}", LoggedInUserId), LoggedInUserId);
                    Cache.Current.Invalidate(String.Format("PhotosForUser_{0}", UserId));
                    Extensions.IsoStorageFileExtensions.DeleteCache(String.Format("Albums_{0}", LoggedInUserId), LoggedInUserId);
                    Cache.Current.Invalidate(String.Format("Albums_{0}", LoggedInUserId));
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
                {
                    Log.Write(error.ToString());
                }
                if (onComplete != null)
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }

        private void DeletePhotoComplete(Photo photo, BooleanResponse result, Exception error, bool handledError, Action<bool, bool> onComplete)
        {
            // The same success test as album deletion: no error and a true Result.
            if (error == null && result != null && result.Result)
            {
                try
                {
                    // Album lists are cleared because they are derived from album contents, such
                    // as photo counts or covers.
                    Extensions.IsoStorageFileExtensions.DeleteCache(String.Format("Albums_{0}", LoggedInUserId), LoggedInUserId);
                    Cache.Current.Invalidate(String.Format("Albums_{0}", LoggedInUserId));
                    // Photos, fullPhotoList and the cache entry are updated; GroupedPhotos still
                    // holds the deleted photo.
                    Photos.Remove(photo);
                    fullPhotoList.Remove(photo);
                    // The entry is rewritten with the remaining photos, so a later cache hit shows
                    // one fewer photo. UserId already holds the album owner's id once an album has
                    // loaded, and tagged and group photos have no album, as in UpdatePhotosOfX.
                    Cache.Current.Set(GetCacheKey(), new CachedAlbum
                    {
                        UserId = UserId,
                        Album = Album,
                        Photos = fullPhotoList.ToList()
                    });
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
                {
                    Log.Write(error.ToString());
                }
                if (onComplete != null)
                    Deployment.Current.Dispatcher.BeginInvoke(() => onComplete(false, handledError));
            }
        }
    }

}
