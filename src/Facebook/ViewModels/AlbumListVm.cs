/*
 * Fills Albums with one person's albums, each given small, normal and large thumbnail URIs. Load
 * and LoadAsync follow the same order: skip if a load is running, try the memory cache and then
 * the disk cache unless refreshing, otherwise run the album multiquery. Web results pass through
 * ProcessLoadedAlbumResults, which filters, attaches covers, caches and then assigns Albums.
 * OnLoadComplete, when set, gets true after a cache or web success and false after a web failure
 * in Load.
 */
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Services;
using Facebook.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Facebook.ViewModels
{
    public class AlbumListVm : LoadableViewModel
    {
        /// <summary>
        /// The album cap sent with UserId in both query paths.
        /// </summary>
        private const int MaxAlbums = 200;

        private List<Models.Album> albums;

        ~AlbumListVm()
        {

        }

        /// <summary>
        /// Load the albums for a single user
        /// </summary>
        public string UserId { get; set; }

        public List<Models.Album> Albums
        {
            get
            {
                return albums;
            }

            private set
            {
                // The check is by reference, so reassigning the same list raises no notice.
                if (value == albums)
                {
                    return;
                }

                albums = value;

                // A null list leaves Status as it was; an empty list shows the no-albums message.
                if (albums != null)
                {
                    Status = albums.Any() ? string.Empty : StringLibrary.MessageNoAlbums;
                }

                RaisePropertyChanged(() => Albums);
            }
        }

        public override void Load(bool isRefresh)
        {
            // A load already running makes this call a no-op, even when a refresh is asked for.
            if (IsLoading)
            {
                return;
            }

            bool isFromCache = false;
            if (!isRefresh)
            {
                // A refresh skips both caches and always goes to the web.
                isFromCache = TryLoadFromCache();
            }

            if (!isFromCache)
            {
                LoadFromWeb();
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        /// <summary>
        /// Awaits the query instead of using a callback; on failure it only logs and sets
        /// DataLoadFailed, without calling OnLoadComplete.
        /// </summary>
        public async Task LoadAsync(bool isRefresh)
        {
            if (IsLoading)
            {
                return;
            }

            try
            {
                bool isFromCache = false;
                if (!isRefresh)
                {
                    isFromCache = TryLoadFromCache();
                }

                if (!isFromCache)
                {
                    Status = StringLibrary.MessageLoading;
                    IsLoading = true;

                    var result = await FacebookData.Current.Multiquery(FqlQueries.GetAlbums(UserId, MaxAlbums));

                    IsLoading = false;
                    ProcessLoadedAlbumResults(result);
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                Log.Write(ex.ToString());
                DataLoadFailed = true;
            }
        }

        private bool TryLoadFromCache()
        {
            List<Models.Album> albumModels;

            // first, try to read it from the in memory cache
            if (Cache.Current.TryGet(string.Format("Albums_{0}", UserId), out albumModels))
            {
                // Cached data is used only for a first fill; if Albums is already set, false is
                // returned and the caller reloads from the web.
                if (albums == null)
                {
                    Albums = albumModels;
                    if (this.OnLoadComplete != null)
                    {
                        this.OnLoadComplete(true);
                    }
                    return true;
                }
            }
            else
            {
                DateTime cachedOn;
                // The disk cache is read with both the viewed user's key and LoggedInUserId.
                if (IsoStorageFileExtensions.TryReadCache(string.Format("Albums_{0}", UserId), LoggedInUserId, out albumModels, out cachedOn))
                {
                    if (albums == null)
                    {
                        // The disk copy is put in memory with its original cachedOn time, so the
                        // next memory hit keeps the same age.
                        Cache.Current.Set(string.Format("Albums_{0}", UserId), albumModels, cachedOn);
                        Albums = albumModels;
                        if (this.OnLoadComplete != null)
                        {
                            this.OnLoadComplete(true);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private void LoadFromWeb()
        {
            Status = StringLibrary.MessageLoading;
            IsLoading = true;

            var query = FqlQueries.GetAlbums(UserId, MaxAlbums);
            FacebookData.Current.Multiquery(query, (results, error) =>
            {
                // IsLoading is cleared before the outcome is checked, so it drops on both success
                // and failure.
                this.IsLoading = false;
                if (error == null)
                {
                    try
                    {
                        // Errors thrown while processing, such as from the casts or
                        // SingleOrDefault, are handled here the same way as a query error.
                        this.ProcessLoadedAlbumResults(results);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.ToString());
                        DataLoadFailed = true;
                        if (this.OnLoadComplete != null)
                        {
                            this.OnLoadComplete(false);
                        }
                    }
                }
                else
                {
                    Log.Write(error.ToString());
                    DataLoadFailed = true;
                    if (this.OnLoadComplete != null)
                    {
                        this.OnLoadComplete(false);
                    }
                }
            });
        }

        private void ProcessLoadedAlbumResults(List<object> results)
        {
            // The multiquery result order is fixed: albums at index 0, their cover photos at index
            // 1.
            var albums = (List<Models.Album>)results[0];
            var photos = (List<Models.Photo>)results[1];

            List<Models.Album> validAlbumsFilteredForCount;
            // Other people's empty albums are dropped; the signed-in user keeps empty albums but
            // never unnamed ones.
            if (UserId != LoggedInUserId)
            {
                validAlbumsFilteredForCount = (from a in albums where a.Count > 0 && !string.IsNullOrEmpty(a.Name) select a).ToList();
            }
            else
            {
                validAlbumsFilteredForCount = (from a in albums where !string.IsNullOrEmpty(a.Name) select a).ToList();
            }

            List<Models.Album> ourAlbums = validAlbumsFilteredForCount;

            foreach (var album in ourAlbums)
            {
                // SingleOrDefault throws if two photos share the cover id, which fails the whole
                // load.
                var coverPhoto = photos.SingleOrDefault(c => c.FqlPid == album.CoverId);

                if (coverPhoto != null)
                {
                    album.AlbumThumbnailUriSmall = coverPhoto.PhotoThumbnailSmallUri;
                    album.AlbumThumbnailUri = coverPhoto.PhotoThumbnailUriLarge;
                    album.AlbumThumbnailUriLarge = coverPhoto.PhotoThumbnailUriLarge;
                }
                else
                {
                    // With no cover photo, a profile album shows the owner's square picture for
                    // all three sizes; other albums use the album id.
                    album.AlbumThumbnailUriSmall = album.Type.Equals("profile") ? Converters.GetGraphImageUri(album.FqlOwner, "square") : Converters.GetGraphImageUri(album.AlbumId, "thumbnail");
                    album.AlbumThumbnailUri = album.Type.Equals("profile") ? Converters.GetGraphImageUri(album.FqlOwner, "square") : Converters.GetGraphImageUri(album.AlbumId, "album"); ;
                    album.AlbumThumbnailUriLarge = album.Type.Equals("profile") ? Converters.GetGraphImageUri(album.FqlOwner, "square") : Converters.GetGraphImageUri(album.AlbumId, "album"); ;
                }
            }

            // Only the signed-in user's albums are written to disk; every user's albums go into
            // the memory cache.
            if (UserId == LoggedInUserId)
            {
                IsoStorageFileExtensions.WriteCache(string.Format("Albums_{0}", UserId), ourAlbums, Common.Constants.CacheLifetimes.Albums, LoggedInUserId);
            }
            Cache.Current.Set(string.Format("Albums_{0}", UserId), ourAlbums);

            // This assigns the field through the property, since the local list above only shadows
            // the field's name.
            this.Albums = ourAlbums;
            if (this.OnLoadComplete != null)
            {
                this.OnLoadComplete(true);
            }
        }
    }
}
