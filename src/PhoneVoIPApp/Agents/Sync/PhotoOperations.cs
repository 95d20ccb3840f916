/*
 * Mirrors the current user's Facebook albums and photos into the phone's online media store and
 * fills People Hub connect tiles with contact photos. The three Sync overloads and GetConnectData
 * are entry points that each take an operation object, check the integration setting, run a
 * private worker and report completion to the operation in a finally block. Album listing creates,
 * updates and deletes album entries, and album content listing does the same for pictures. Cover
 * and image requests fetch bytes over HTTP through GetRequestStream and store them on an entry
 * that already exists. All work shares the one OnlineMediaManager obtained in the constructor.
 */
namespace PhoneVoIPApp.Agents.Sync
{
    #region

    using Agents.Helpers;
    using Facebook.Helpers;
    using Facebook.Models;
    using Facebook.Services;
    using Facebook.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using Windows.Phone.PersonalInformation;
    using Windows.Phone.SocialInformation;
    using Windows.Phone.SocialInformation.OnlineMedia;

    #endregion

    public class PhotoOperations
    {
        #region Constructors and Destructors

        public PhotoOperations()
        {
            // Blocks until the media manager is returned, so the field is set before any Sync call
            // uses it.
            this.mediaManager = OnlineMediaManager.RequestMediaManagerAsync().AsTask().Result;
        }

        #endregion

        #region Public Methods and Operators

        public async Task Sync(DownloadAlbumCoverOperation downloadAlbumCoverOperation)
        {
            try
            {
                // The early return still runs the finally block, so the operation is notified even
                // when integration is off.
                if (!PeopleHubSettingsVm.IntergrationEnabled)
                {
                    return;
                }

                await this.ProcessDownloadAlbumCover(downloadAlbumCoverOperation.AlbumId);
            }
            catch
            {
            }
            finally
            {
                // Completion is reported as true in every case, because any exception from the
                // worker is swallowed by the empty catch above.
                downloadAlbumCoverOperation.SafeNotifyCompletion(true);
            }
        }

        public async Task Sync(DownloadAlbumItemsOperation downloadAlbumItemsOperation)
        {
            try
            {
                if (!PeopleHubSettingsVm.IntergrationEnabled)
                {
                    return;
                }

                // A null or empty parent id asks for the top-level album list; any other value
                // asks for the photos inside that one album.
                if (string.IsNullOrEmpty(downloadAlbumItemsOperation.ParentAlbumId))
                {
                    await this.CreateRootAlbums();
                }
                else
                {
                    await this.CreateAlbumContents(downloadAlbumItemsOperation.ParentAlbumId);
                }
            }
            catch
            {
            }
            finally
            {
                downloadAlbumItemsOperation.SafeNotifyCompletion(true);
            }
        }

        public async Task Sync(DownloadImageOperation downloadImageOperation)
        {
            try
            {
                if (!PeopleHubSettingsVm.IntergrationEnabled)
                {
                    return;
                }

                await this.ProcessDownloadImage(downloadImageOperation.PhotoId, downloadImageOperation.DesiredImageType);
            }
            catch
            {
            }
            finally
            {
                downloadImageOperation.SafeNotifyCompletion(true);
            }
        }

        public async Task GetConnectData(DownloadRichConnectDataOperation downloadConnectDataOperation)
        {
            // Starts true and turns false if the setup throws or any single contact fails; the
            // early return when integration is off still reports true.
            var success = true;
            try
            {
                if (!PeopleHubSettingsVm.IntergrationEnabled)
                {
                    return;
                }

                var contactBindingManager = await ContactBindings.GetAppContactBindingManagerAsync();

                foreach (var id in downloadConnectDataOperation.Ids)
                {
                    // Each id has its own try, so one failing contact marks the result false but
                    // the loop goes on with the remaining ids.
                    try
                    {
                    List<Photo> photos;
                    var imageQuery = FqlQueries.GetPhotoUrisOfX(id, 3);
                    photos = await FacebookData.Current.Query<List<Photo>>(imageQuery);

                    var contactBinding = await contactBindingManager.GetContactBindingByRemoteIdAsync(id);

                    ConnectTileData data = new ConnectTileData();
                    // The tile title is the binding's first and last name joined by one space.
                    data.Title = contactBinding.FirstName + " " + contactBinding.LastName;
                    if (photos.Count > 0)
                    {
                        
                        foreach (Photo facebookImage in photos)
                        {
                            // Photos without a large thumbnail URI add no tile image.
                            if (facebookImage.PhotoThumbnailUriLarge != null)
                            {
                                var tileImage = new ConnectTileImage();
                                tileImage.ImageUrl = facebookImage.PhotoThumbnailUriLarge.ToString();
                                data.Images.Add(tileImage);
                            }

                        }
                    }
                    else
                    {
                        var tileImage = new ConnectTileImage();
                        // When the query returns no photos, the tile falls back to the image
                        // packaged with the app.
                        tileImage.ImageUrl = "ms-appx:///Assets/Tiles/FacebookTile.png";
                        data.Images.Add(tileImage);
                    }

                    contactBinding.TileData = data;
                    // The tile data takes effect only once the binding is saved back through the
                    // manager.
                    await contactBindingManager.SaveContactBindingAsync(contactBinding);
                    }
                    catch
                    {
                        success = false;
                    }
                }
            }
            catch
            {
                success = false;
            }
            finally
            {
                downloadConnectDataOperation.SafeNotifyCompletion(success);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looks up an album entry by its remote id; when none exists nothing happens. Otherwise
        /// the cover is downloaded from the stored CoverImageUrl, set on the album and saved.
        /// Errors are swallowed so the caller's finally still runs.
        /// </summary>
        private async Task ProcessDownloadAlbumCover(string albumId)
        {
            try
            {
                var albumRoot = await this.mediaManager.GetPictureAlbumByRemoteIdAsync(albumId);

                if (albumRoot != null)
                {
                    // The response stream is disposed as soon as the cover has been set, before
                    // the album is saved.
                    using (Stream imageStream = await this.GetRequestStream(albumRoot.CoverImageUrl))
                    {
                        await albumRoot.SetCoverImageAsync(imageStream.AsInputStream());
                    }

                    await this.mediaManager.SavePictureAlbumAsync(albumRoot);
                }
            }
            catch
            {
            }
        }

        private async Task ProcessDownloadImage(string photoId, ImageType imageType)
        {
            try
            {
                OnlinePicture picture = await this.mediaManager.GetPictureByRemoteIdAsync(photoId);

                // ThumbnailLarge reads from ThumbnailLargeUrl and every other image type reads
                // from ThumbnailSmallUrl; the switch below then picks which slot of the picture
                // receives the bytes.
                using (Stream imageStream = await this.GetRequestStream(imageType == ImageType.ThumbnailLarge
                                                                            ? picture.ThumbnailLargeUrl
                                                                            : picture.ThumbnailSmallUrl))
                {
                    switch (imageType)
                    {
                        case ImageType.Content:
                            await picture.SetContentAsync(imageStream.AsInputStream());
                            break;
                        case ImageType.ThumbnailLarge:
                            await picture.SetThumbnailLargeAsync(imageStream.AsInputStream());
                            break;
                        default:
                            await picture.SetThumbnailSmallAsync(imageStream.AsInputStream());
                            break;
                    }
                }

                // The picture is saved only after the stream has been consumed and disposed.
                await this.mediaManager.SaveMediaItemAsync(picture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reconciles the root album's children with the user's Facebook album list: changed albums
        /// are created or updated in one batch, and store entries no longer matched by any Facebook
        /// album are deleted.
        /// </summary>
        private async Task CreateRootAlbums()
        {
            try
            {
                var albumListVm = new AlbumListVm { UserId = AppAndUserSettings.AppSettings.CurrentUserId };

                await albumListVm.LoadAsync(true);

                OnlinePictureAlbum rootAlbum = await this.mediaManager.GetRootPictureAlbumAsync();

                // Begins as every item under the root; each matched Facebook album is removed from
                // it, so whatever remains at the end is deleted.
                IList<IOnlineMediaItem> existingAlbums = await rootAlbum.GetContentsQuery().GetItemsAsync();

                IList<OnlinePictureAlbum> tempAlbums = new List<OnlinePictureAlbum>();

                foreach (Album album in albumListVm.Albums)
                {
                    for (var i = 0; i < existingAlbums.Count; i++)
                    {
                        if (existingAlbums[i].RemoteId == album.AlbumId)
                        {
                            existingAlbums.RemoveAt(i);
                            // Setting i to Count ends the loop after the first match, so at most
                            // one entry per album id is removed. With [A, B, C] and id B, B is
                            // removed at i = 1, i becomes 2 and the loop stops.
                            i = existingAlbums.Count;
                        }
                    }

                    // Empty albums are skipped only after being removed from existingAlbums, so an
                    // existing entry for an empty album is neither updated nor deleted.
                    if (album.IsAlbumEmpty)
                    {
                        continue;
                    }

                    var albumRoot = await this.mediaManager.GetPictureAlbumByRemoteIdAsync(album.AlbumId);

                    if (albumRoot == null)
                    {
                        // New albums are placed under the root album's local Id.
                        albumRoot = this.mediaManager.CreatePictureAlbum(album.AlbumId, rootAlbum.Id);
                    }

                    // VersionStamp holds the Facebook ModifiedTime; when the two match, the album
                    // is left unchanged and not saved.
                    if (albumRoot.VersionStamp != album.ModifiedTime)
                    {
                        albumRoot.CoverImageUrl = album.AlbumThumbnailUriLarge;
                        albumRoot.RequiresAuthentication = false;
                        albumRoot.Title = album.Name;
                        albumRoot.VersionStamp = album.ModifiedTime;

                        tempAlbums.Add(albumRoot);
                    }
                }

                if (tempAlbums.Count > 0)
                {
                    // All changed albums are saved in a single call, and only when there is at
                    // least one.
                    await this.mediaManager.SavePictureAlbumsAsync(tempAlbums);
                }

                foreach (IOnlineMediaItem mediaItem in existingAlbums)
                {
                    await this.mediaManager.DeleteMediaItemAsync(mediaItem);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds or refreshes the picture entries of one album already in the store; if the parent
        /// album isn't found, nothing is done. Entries that remain unmatched after the photo loop
        /// are deleted.
        /// </summary>
        private async Task CreateAlbumContents(string albumId)
        {
            try
            {
                OnlinePictureAlbum parentAlbum = await this.mediaManager.GetPictureAlbumByRemoteIdAsync(albumId);

                if (parentAlbum != null)
                {
                    AlbumPageVm albumPageVm = new AlbumPageVm();
                    albumPageVm.UserId = AppAndUserSettings.AppSettings.CurrentUserId;
                    albumPageVm.AlbumId = albumId;

                    await albumPageVm.LoadAsync(true);
                    List<OnlinePicture> picturesTemp = new List<OnlinePicture>();
                    // Holds the album's current items; matched photos are removed from it and the
                    // remainder is deleted after saving.
                    IList<IOnlineMediaItem> existingAlbums = await parentAlbum.GetContentsQuery().GetItemsAsync();

                    foreach (Photo facebookImage in albumPageVm.Photos)
                    {
                        OnlinePicture picture;
                        if (existingAlbums.Contains(facebookImage.PhotoId))
                        {
                            picture = await this.mediaManager.GetPictureByRemoteIdAsync(facebookImage.PhotoId);
                            existingAlbums.Remove(facebookImage.PhotoId);
                        }
                        else
                        {
                            picture = this.mediaManager.CreatePicture(facebookImage.PhotoId, parentAlbum.Id);
                        }

                        
                        // The converted creation time serves as the change marker: a picture whose
                        // stored CreationTime already equals it is left out of the save batch.
                        if (picture.CreationTime != DateHelper.ConvertToDateTime(facebookImage.CreatedTime))
                        {
                            picture.CreationTime = DateHelper.ConvertToDateTime(facebookImage.CreatedTime);
                            picture.Title = facebookImage.Caption ?? string.Empty;
                            picture.ThumbnailLargeUrl = facebookImage.PhotoThumbnailUriLarge;
                            picture.ThumbnailSmallUrl = facebookImage.PhotoThumbnailUriLarge;
                            picturesTemp.Add(picture);
                        }

                        // The batch is flushed once it holds more than 500 pictures, so each call
                        // saves at most 501. For example, 1200 changed photos are saved as 501,
                        // 501 and then 198 in the final call.
                        if (picturesTemp.Count > 500)
                        {
                            await this.mediaManager.SaveMediaItemsAsync(picturesTemp);
                            picturesTemp = new List<OnlinePicture>();
                        }
                    }

                    // Saves whatever remains from the last partial batch, which may be empty.
                    await this.mediaManager.SaveMediaItemsAsync(picturesTemp);

                    foreach (IOnlineMediaItem onlineMediaItem in existingAlbums)
                    {
                        // Each leftover item is loaded as a picture by its remote id before it is
                        // deleted.
                        OnlinePicture pictur = await this.mediaManager.GetPictureByRemoteIdAsync(onlineMediaItem.RemoteId);
                        await this.mediaManager.DeleteMediaItemAsync(pictur);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Issues a plain GET to the URI and returns the response body as a stream that the caller
        /// must dispose.
        /// </summary>
        private async Task<Stream> GetRequestStream(Uri requestUri)
        {
            var webrequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            webrequest.Method = "GET";

            return await webrequest.ExecuteAsStream(false);
        }

        /// <summary>
        /// Set once in the constructor and shared by every worker method.
        /// </summary>
        private readonly OnlineMediaManager mediaManager;

        #endregion
    }
}
