/*
 * Loads a person's albums and tagged photos into bindable properties. Load tries the in-memory
 * cache first, then an isolated-storage cache tied to the signed-in user, and falls back to a web
 * multiquery. LoadFromWeb clears the lists, marks the model busy and sends the query. Its
 * callback, UpdateAlbums, filters albums, fills cover thumbnails, joins photos with tag records,
 * sets the no-photos message and writes the caches. Setting Albums re-announces the derived pair
 * and remainder views. A handler on the model's own PropertyChanged picks the teaser photos
 * whenever Photos is assigned. UserId must be set before Load, since it keys both the caches and
 * the query.
 */
namespace Facebook.ViewModels
{
    using Common;
    using Common.Instrumentation;
    using Extensions;
    using Facebook.Helpers;
    using Localization;
    using Models;
    using Services;
    using static Facebook.Services.AppAndUserSettings;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class UserPhotosVm : LoadableViewModel
    {
        /// <summary>
        /// Album limit handed to the photos query; the largest int means this class asks for no
        /// smaller cap.
        /// </summary>
        private const int MaxAlbums = int.MaxValue;

        private string noAlbumsMessage;
        private string noPhotosMessage;

        private List<Album> albums;
        private List<UserTaggedPhoto> photos;

        /// <summary>
        /// Teaser chosen by GetPhotoListTeaser(false); the random one below is refreshed only when
        /// the banner setting is on.
        /// </summary>
        private UserTaggedPhoto photosListTeaser;
        private UserTaggedPhoto photosListTeaserRandom;

        public UserPhotosVm()
        {
            // Listening to its own notifications means every Photos assignment, whether from
            // cache, web or the empty reset in LoadFromWeb, recomputes the teasers.
            this.PropertyChanged += this.UserPhotosVmPropertyChanged;
        }

        ~UserPhotosVm()
        {
        }

        public List<Album> Albums
        {
            get
            {
                return this.albums;
            }

            set
            {
                if (value != this.albums)
                {
                    this.albums = value;
                    // MostRecentAlbums and TheRestOfThem have no backing fields and are rebuilt
                    // from Albums, so their bindings must be told when Albums changes.
                    this.RaisePropertyChanged(() => this.Albums);
                    this.RaisePropertyChanged(() => this.MostRecentAlbums);
                    this.RaisePropertyChanged(() => this.TheRestOfThem);
                }
            }
        }

        /// <summary>
        /// Splits Albums into consecutive pairs, building a new list on every read; 5 albums give
        /// [[0,1],[2,3],[4]], an empty list gives no pairs, and null Albums gives null.
        /// </summary>
        public IEnumerable<List<Album>> MostRecentAlbums
        {
            get
            {
                if (this.Albums == null)
                {
                    return null;
                }

                var mostRecentAlbums = new List<List<Album>>();

                for (int i = 0; i < this.Albums.Count; i += 2)
                {
                    var albumSet = new List<Album>();

                    // Math.Min stops the inner loop at the end of the list, so with an odd count
                    // the last group holds one album.
                    for (int j = i; j < Math.Min(i + 2, this.Albums.Count); j++)
                    {
                        albumSet.Add(this.Albums[j]);
                    }

                    mostRecentAlbums.Add(albumSet);
                }

                return mostRecentAlbums;
            }
        }

        public string NoAlbumsMessage
        {
            get
            {
                return this.noAlbumsMessage;
            }

            set
            {
                if (value != this.noAlbumsMessage)
                {
                    this.noAlbumsMessage = value;
                    this.RaisePropertyChanged(() => this.NoAlbumsMessage);
                    this.RaisePropertyChanged(() => this.NoAlbumsVisibility);
                }
            }
        }

        public Visibility NoAlbumsVisibility
        {
            get
            {
                // A null message and an empty message both collapse the panel.
                return string.IsNullOrEmpty(this.noAlbumsMessage) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string NoPhotosMessage
        {
            get
            {
                return this.noPhotosMessage;
            }

            set
            {
                if (value != this.noPhotosMessage)
                {
                    this.noPhotosMessage = value;
                    this.RaisePropertyChanged(() => this.NoPhotosMessage);
                    this.RaisePropertyChanged(() => this.NoPhotosVisibility);
                }
            }
        }

        public Visibility NoPhotosVisibility
        {
            get
            {
                return string.IsNullOrEmpty(this.noPhotosMessage) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public List<UserTaggedPhoto> Photos
        {
            get
            {
                return this.photos;
            }

            set
            {
                if (value != this.photos)
                {
                    this.photos = value;
                    this.RaisePropertyChanged(() => this.Photos);
                }
            }
        }

        public UserTaggedPhoto PhotosListTeaser
        {
            get
            {
                return this.photosListTeaser;
            }

            set
            {
                if (this.photosListTeaser != value)
                {
                    this.photosListTeaser = value;
                    this.RaisePropertyChanged(() => this.PhotosListTeaser);
                    // UserPhotoVisibility is computed from the teaser, so its binding is refreshed
                    // here.
                    this.RaisePropertyChanged(() => this.UserPhotoVisibility);
                }
            }
        }

        public UserTaggedPhoto PhotosListTeaserRandom
        {
            get
            {
                return this.photosListTeaserRandom;
            }

            set
            {
                if (this.photosListTeaserRandom != value)
                {
                    this.photosListTeaserRandom = value;
                    this.RaisePropertyChanged(() => this.PhotosListTeaserRandom);
                }
            }
        }

        public IEnumerable<Album> TheRestOfThem
        {
            get
            {
                if (this.Albums == null)
                {
                    return null;
                }

                // Everything after the first six albums; 8 albums give the last 2, and six or
                // fewer give an empty list.
                return this.Albums.Skip(6).ToList();
            }
        }

        public bool UsePhotoPaging
        {
            get;
            set;
        }

        public string UserId
        {
            get;
            set;
        }

        public Visibility UserPhotoVisibility
        {
            get
            {
                // Hidden both when there is no teaser and when the teaser has no large thumbnail
                // to show.
                if (this.photosListTeaser == null || this.photosListTeaser.PhotoThumbnailUriLarge == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public override void Load(bool isRefresh)
        {
            // Calls made while a web request is pending are ignored; UpdateAlbums clears IsLoading
            // on every path, so a later Load can retry.
            if (this.IsLoading)
            {
                return;
            }

            if (isRefresh)
            {
                // A refresh skips both caches and always queries the web.
                this.LoadFromWeb();
                return;
            }

            CachedUserPhotos cached;
            if (Cache.Current.TryGet(string.Format("PhotosForUser_{0}", this.UserId), out cached))
            {
                // Only empty properties are filled, so lists already bound on a revisit are not
                // replaced.
                if (this.albums == null)
                {
                    this.Albums = cached.Albums;
                }

                if (this.photos == null)
                {
                    this.Photos = cached.Photos;
                }

                PerformanceTimer.StopTimingScenario(TimerScenario.TtiUserPhotos);
                return;
            }

            CachedUserPhotos cache;
            DateTime expiration;
            // The storage cache is read with the same key plus the signed-in user's id; a hit is
            // copied into the memory cache with its stored expiration so the next Load finds it
            // there.
            if (IsoStorageFileExtensions.TryReadCache(string.Format("PhotosForUser_{0}", this.UserId), LoggedInUserId, out cache, out expiration))
            {
                // When albums are already set, the stored data is not applied, but Load still
                // returns without a web request.
                if (this.albums == null)
                {
                    Cache.Current.Set(string.Format("PhotosForUser_{0}", this.UserId), cache, expiration);
                    this.Albums = cache.Albums;
                    this.Photos = cache.Photos;
                }

                PerformanceTimer.StopTimingScenario(TimerScenario.TtiUserPhotos);
                return;
            }

            this.LoadFromWeb();
        }

        public override void UnwireEventHandlers()
        {
        }

        private UserTaggedPhoto GetPhotoListTeaser(bool random)
        {
            // Returns null for an empty list. Callers only reach this with Photos non-null, and a
            // non-empty list also clears the no-photos message as a side effect.
            if (this.Photos.Count > 0)
            {
                this.NoPhotosMessage = string.Empty;

                // Prefers wide photos, newest first; a ratio of 1.5 passes, while exactly 1.3 or
                // 2.0 does not.
                var validPhotos = from p in this.Photos
                                  where p.AspectRatio > 1.3m &&
                                        p.AspectRatio < 2.0m
                                  orderby p.CreatedTime descending
                                  select p;

                var tagInfo = validPhotos.ToList();
                if (tagInfo.Count > 0)
                {
                    if (random)
                    {
                        // Random.Next(n) returns 0 to n-1, and that index is used as the skip
                        // count; with one candidate, Next(1) returns 0, so that photo is picked.
                        return tagInfo.Skip(new Random().Next(tagInfo.Count)).FirstOrDefault();
                    }

                    return tagInfo.FirstOrDefault();
                }
                else
                {
                    // With no photo in the ratio range, the pick falls back to the whole list in
                    // its original order.
                    if (random)
                    {
                        return this.Photos.Skip(new Random().Next(this.Photos.Count)).FirstOrDefault();
                    }

                    return this.Photos.FirstOrDefault();
                }
            }

            return null;
        }

        private void LoadFromWeb()
        {
            // The empty lists fire Photos and Albums notifications, which reset the teasers to
            // null and empty the album groupings before the request is sent.
            this.Albums = new List<Album>();
            this.Photos = new List<UserTaggedPhoto>();
            this.Status = StringLibrary.MessageLoading;
            // IsLoading stays true until the callback runs, which blocks further Load calls.
            this.IsLoading = true;
            FacebookData.Current.Multiquery(FqlQueries.GetPhotosForUser(
                    this.UserId,
                    MaxAlbums),
                    this.UpdateAlbums,
                    null);
        }

        /// <summary>
        /// Results are positional: 0 albums, 1 cover photos, 2 photos, 3 tag records. A cast
        /// failure or a missing entry throws inside the try block and marks the load failed.
        /// </summary>
        private void UpdateAlbums(List<object> results, Exception error)
        {
            this.IsLoading = false;

            if (error == null)
            {
                try
                {
                    this.Status = string.Empty;
                    var resultAlbums = (List<Album>)results[0];
                    var covers = (List<Photo>)results[1];

                    List<Album> albumsWithName;
                    // Unnamed albums are always dropped; for other users, empty albums are dropped
                    // too, while the signed-in user also sees named albums with a count of 0.
                    if (this.UserId != LoggedInUserId)
                    {
                        albumsWithName = resultAlbums.Where(a => a.Count > 0 && !string.IsNullOrEmpty(a.Name)).ToList();
                    }
                    else
                    {
                        albumsWithName = resultAlbums.Where(a => !string.IsNullOrEmpty(a.Name)).ToList();
                    }

                    foreach (var album in albumsWithName)
                    {
                        // SingleOrDefault throws if two covers share a pid, which ends in the
                        // catch block below.
                        var cover = covers.SingleOrDefault(c => c.FqlPid == album.CoverId);
                        if (cover != null)
                        {
                            album.AlbumThumbnailUriSmall = cover.PhotoThumbnailSmallUri;
                            album.AlbumThumbnailUri = cover.PhotoThumbnailUriLarge;
                            album.AlbumThumbnailUriLarge = cover.PhotoThumbnailUriLarge;
                        }
                        else
                        {
                            // With no matching cover, profile albums use the owner's square image
                            // for all three sizes; other albums get a graph thumbnail for the
                            // small size and a bundled placeholder for the others.
                            album.AlbumThumbnailUriSmall = album.Type.Equals("profile") ? Converters.GetGraphImageUri(album.FqlOwner, "square") : Converters.GetGraphImageUri(album.AlbumId, "thumbnail");
                            album.AlbumThumbnailUri = album.Type.Equals("profile") ? Converters.GetGraphImageUri(album.FqlOwner, "square") : new Uri("/Assets/Image Placeholders/PhotoPlaceholder.png", UriKind.Relative);
                            album.AlbumThumbnailUriLarge = album.Type.Equals("profile") ? Converters.GetGraphImageUri(album.FqlOwner, "square") : new Uri("/Assets/Image Placeholders/PhotoPlaceholder.png", UriKind.Relative);
                        }
                    }

                    this.Albums = albumsWithName;

                    var results2 = results[2] as List<Photo>;
                    var tags = results[3] as List<UserTaggedPhoto>;
                    // Pairs each photo with every tag record of the same pid, so a photo with two
                    // tag records yields two entries and a photo with none is dropped; the
                    // coordinates come from the tag record.
                    this.Photos = results2.SelectMany(p => tags.Where(t => t.FqlPid == p.FqlPid), (p, t) => new UserTaggedPhoto()
                            {
                                FqlPid = p.FqlPid,
                                PhotoId = p.FqlPid,
                                Source = p.Source,
                                FqlSrcBig = p.FqlSrcBig,
                                FqlSrcSmall = p.FqlSrcSmall,
                                XCoOrd = t.XCoOrd,
                                YCoOrd = t.YCoOrd,
                                FqlSrcWidth = p.FqlSrcWidth,
                                FqlSrcHeight = p.FqlSrcHeight
                            }).ToList();

                    // The message appears only when both photos and albums come back empty.
                    if (this.Photos.Count > 0 || this.Albums.Count > 0)
                    {
                        this.NoPhotosMessage = string.Empty;
                    }
                    else
                    {
                        this.NoPhotosMessage = StringLibrary.MessageNoPhotos;
                    }

                    CachedUserPhotos cache = new CachedUserPhotos();
                    cache.Albums = albumsWithName;
                    // The cache holds the same list instances that were just assigned to the
                    // properties.
                    cache.Photos = this.photos;
                    cache.UserId = this.UserId;

                    // Only the signed-in user's own photos are written to storage, with the album
                    // cache lifetime; other users' results are kept in memory only, stored without
                    // an explicit expiration.
                    if (this.UserId == LoggedInUserId)
                    {
                        IsoStorageFileExtensions.WriteCache(string.Format("PhotosForUser_{0}", this.UserId), cache, Constants.CacheLifetimes.Albums, LoggedInUserId);
                    }

                    Cache.Current.Set(string.Format("PhotosForUser_{0}", this.UserId), cache);
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    this.DataLoadFailed = true;
                }
            }
            else
            {
                Log.Write(error.ToString());
                this.DataLoadFailed = true;
            }

            // The timing scenario is stopped on success, on a thrown exception and on a reported
            // error alike.
            PerformanceTimer.StopTimingScenario(TimerScenario.TtiUserPhotos);
        }

        private void UserPhotosVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is compared as a string; a null Photos leaves the teasers
            // unchanged.
            if (e.PropertyName == "Photos" && this.Photos != null)
            {
                this.PhotosListTeaser = this.GetPhotoListTeaser(false);

                // With the banner setting off, the random teaser keeps whatever value it last had.
                if (UserSettings.TurnOnBannerImage)
                {
                    this.PhotosListTeaserRandom = this.GetPhotoListTeaser(true);
                }
            }
        }
    }
}
