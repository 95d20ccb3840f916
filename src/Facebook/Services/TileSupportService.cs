/*
 * Builds and updates the app's Windows Phone Start-screen tiles: the primary tile and pinned
 * secondary tiles for pages, groups, events, albums and message threads. Tile faces are produced
 * by laying out XAML controls or composed Image elements off-screen, rendering them into
 * WriteableBitmaps, writing them as JPEGs under Shared/ShellContent in isolated storage, and
 * pointing tile data at them with isostore: URIs. The cover-photo path for the primary tile shares
 * static state (two downloaded flags and two Image fields) between DownloadTileTitleImage,
 * DownloadCoverPhoto and ComposeImage, which compose only after both images have opened. Pinned
 * tiles are found by matching their NavigationUri against the deep-link strings built here, and
 * counts are routed by key to flip, cycle or iconic tile updates. Image and tile update failures
 * are caught and logged, with several paths falling back to bundled default assets.
 */
namespace Facebook.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using Extensions;

    using Facebook.Models;
    using Facebook.Models.Tiles;
    using Facebook.Notification;
    using Facebook.Notification.BackgroundSupport.Models;
    using Facebook.Notification.Controls;
    using Facebook.Notification.Services;
    using Facebook.Utils;
    using Facebook.Views;

    using Microsoft.Phone.Shell;

    using Windows.Web.Http;

    using FacebookShellTileData = Facebook.Notification.BackgroundSupport.Models.FacebookShellTileData;
    using Notification = Facebook.Notification;

    /// <summary>
    /// Every member is static, so the fields below hold one process-wide state that every caller
    /// shares, including callbacks that complete later on the dispatcher.
    /// </summary>
    public class TileSupportService
    {
        /// <summary>
        /// Matches an http, https or ftp URL together with any non-whitespace characters touching
        /// it on either side; the text before the URL, the URL itself and the text after it land in
        /// separate capture groups.
        /// </summary>
        public const string UriPattern = @"(\S*)((http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)(\S*)";

        /// <summary>
        /// Set to true by the cover image's ImageOpened handler and reset to false by
        /// GetCoverPhoto; ComposeImage does nothing until this and tileTitleImageDownloaded are
        /// both true.
        /// </summary>
        private static bool coverImageDownloaded = false;

        /// <summary>
        /// Partner flag to coverImageDownloaded, set by the title image's ImageOpened handler and
        /// reset at the start of each GetCoverPhoto run.
        /// </summary>
        private static bool tileTitleImageDownloaded = false;

        /// <summary>
        /// Isolated-storage path of the wide primary image read by UpdateTileData and
        /// CheckCoverPictureImageExistsInStorage; SetDefaultTile empties it, and an empty or
        /// whitespace value makes CoverOrDefaultImage fall back to the bundled WideTile.png.
        /// </summary>
        private static string wideTileImagePath;

        /// <summary>
        /// A message whose first character is in this set is wrapped in double quotes by
        /// SanitizeTileMessage before it reaches the tile.
        /// </summary>
        private static char[] disallowedTileMessageStartCharacters = { '@' };

        /// <summary>
        /// Minimum OS version that IsTargetedVersion, and through it IsWideTileSupported, accepts.
        /// </summary>
        private static System.Version targetedVersion = new System.Version(7, 10, 8858);

        /// <summary>
        /// Image controls kept between the start of the downloads and composition; GetCoverPhoto
        /// clears both and the download methods replace them, so only the latest run's controls can
        /// be composed.
        /// </summary>
        private static Image coverImage;

        private static Image tileTitleImage;
        
        public static bool IsTargetedVersion
        {
            get
            {
                // System.Version compares component by component, so 7.10.8858 and any later build
                // return true: 8.0 passes on its major number, while 7.10.8107 fails on its build
                // number.
                return global::Phone.Stubs.PhoneOS.OSVersion.Version >= TileSupportService.targetedVersion;
            }
        }

        public static string WideTileImagePath
        {
            get
            {
                // Shared with every caller; setting it changes which stored file UpdateTileData
                // uses as the wide background on its next call.
                return wideTileImagePath;
            }

            set
            {
                wideTileImagePath = value;
            }
        }

        public static bool IsWideTileSupported
        {
            // The secondary tiles are only supported from 7.1 because we cannot set the wide tile
            // using reflection in WP8
            get
            {
                // Same result as IsTargetedVersion, so wide-tile support and the flip-tile path in
                // UpdateTileData depend on a single version check.
                return IsTargetedVersion;
            }
        }

        /// <summary>
        /// Message to show that the user needs to manually remove the tile
        /// </summary>
        /// <param name="tile">
        /// The tile.
        /// </param>
        public static void RequestUserUpdatesTileMessage(ShellTile tile)
        {
            // Replaces the tile face with the chat asset, the localized unpin prompt as title and
            // a zero count, so the tile itself tells the user what to do.
            StandardTileData noInternetTileData =
                    new StandardTileData
                    {
                        BackgroundImage = new Uri("/Assets/Tiles/ChatTile.png", UriKind.Relative),
                        Title = Facebook.Localization.StringLibrary.PleaseUnPinTile,
                        Count = 0
                    };

            // This is the fallback UpdateTile uses when an update throws, so a failure here is
            // only logged and nothing retries.
            try
            {
                tile.Update(noInternetTileData);
            }
            catch (Exception updateTileEx)
            {
                Log.Write("Problem requesting tile is unpinned " + updateTileEx.ToString());
            }
        }

        /// <summary>
        /// Retrieves the cover image from the data source and updates the correct tile with it
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="coverPhotoSource">
        /// The cover photo source.
        /// </param>
        /// <param name="userId">
        /// The user id.
        /// </param>
        /// <param name="updatePrimaryTile">
        /// The update Primary Tile.
        /// </param>
        public static void UpdatePrimaryTile(string message, string coverPhotoSource, string userId, bool updatePrimaryTile)
        {
            // GetCoverPhoto only queues its work on the dispatcher, so this method returns before
            // any image is downloaded or the tile changes.
            message = SanitizeTileMessage(message);

            GetCoverPhoto(message, coverPhotoSource, userId, updatePrimaryTile);
        }

        /// <summary>
        /// Returns a version of the tile message safe for Launcher UI
        /// </summary>
        private static string SanitizeTileMessage(string message)
        {
            // Null, empty and whitespace messages are returned unchanged, and message[0] is read
            // only after that check, so no index error occurs; for example "@team hi" becomes
            // "\"@team hi\"".
            if (!string.IsNullOrWhiteSpace(message) && disallowedTileMessageStartCharacters.Contains(message[0]))
            {
                return string.Format(CultureInfo.CurrentCulture, "\"{0}\"", message);
            }

            return message;
        }

        public static void GetCoverPhoto(string message, string coverPhotoSource, string userId, bool updateTile)
        {
            message = null;

            // Clearing the flags and Image fields before queueing the work means ComposeImage's
            // four-part readiness check starts out false for this run.
            tileTitleImageDownloaded = false;
            coverImageDownloaded = false;
            tileTitleImage = null;
            coverImage = null;

            // Open the image through the Dispatcher to avoid cross-threading exceptions on the Image control
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // We've been having a problem with some images being a null intermittently
                    // Or we could possibly be running into an OutOfRangeException, wich cancels
                    // the entire tile download. To deal with that last scenario, reseting the tile
                    // to default
                    if (string.IsNullOrWhiteSpace(coverPhotoSource))
                    {
                        // With no cover source nothing is downloaded; the tile goes straight back
                        // to its default wide image.
                        SetDefaultTile(userId, message);
                    }
                    else
                    {
                        // This has to be secuential, because the tile title image has to be
                        // on top of the cover
                        DownloadTileTitleImage(userId, @"/Assets/TileTitle.png", message, updateTile);
                        DownloadCoverPhoto(coverPhotoSource, message, userId, updateTile);
                    }
                }
                catch (Exception ex)
                {
                    SetDefaultTile(userId, message);
                    Log.Write("Error when updating the tile image " + ex);
                }
            });
        }

        /// <summary>
        /// Resets the tile to the default image.
        /// </summary>
        private static void SetDefaultTile(string userId, string message)
        {
            // Emptying the shared path makes CoverOrDefaultImage choose the bundled wide image,
            // and forceUpdate true makes UpdateTileData also fill the back face even when the
            // message is empty.
            wideTileImagePath = string.Empty;
            UpdateTileData(userId, message, true);
        }

        private static void DownloadTileTitleImage(string userId, string imagePath, string message, bool tileUpdate)
        {
            // Sized to the 691 by 336 wide face that the rest of this class renders; UniformToFill
            // scales to cover the whole area, cropping overflow.
            tileTitleImage = new Image
            {
                Width = 691,
                Height = 336,
                Stretch = Stretch.UniformToFill
            };

            // BitmapCreateOptions.None turns off the default delayed creation, so the bitmap loads
            // and raises ImageOpened even though it is never placed in the visual tree.
            var downloader = new BitmapImage { CreateOptions = BitmapCreateOptions.None };

            // Failure is only logged; tileTitleImageDownloaded stays false, so ComposeImage never
            // composes in this run and the tile keeps its previous image.
            downloader.ImageFailed += (s, e) =>
            {
                Log.Write("An error occurred while downloading the tile title image: " + e.ErrorException);
            };

            // The composed result is written to the user's cover-photo path, so each run
            // overwrites the same file for a given user.
            downloader.ImageOpened += (s, e) =>
            {
                tileTitleImageDownloaded = true;
                var coverImagePath = CoverPhotoPath(userId);
                ComposeImage(userId, message, tileUpdate, coverImagePath);
            };

            // Setting UriSource starts the load, so the handlers above are attached first to make
            // sure neither event can be missed.
            downloader.UriSource = new Uri(imagePath, UriKind.Relative);
            tileTitleImage.Source = downloader;
        }

        /// <summary>
        /// Fetches the photo through GetPhoto, decodes it, renders it into a 691 by 336 Image
        /// through ComposeImage and writes it to Shared/ShellContent/{id}.jpg. For id "42" the
        /// result is isostore:/Shared/ShellContent/42.jpg. A non-success status, including the
        /// synthesized ExpectationFailed that GetPhoto returns on network errors, yields the
        /// bundled wide tile image instead.
        /// </summary>
        public static async Task<Uri> DownloadPhotoToLocal(string id, Uri photoLocation)
        {
            var filePath = string.Format("Shared/ShellContent/{0}.jpg", id);
            var data = await GetPhoto(photoLocation);
            var downloader = new BitmapImage { CreateOptions = BitmapCreateOptions.None };
            Uri uri;
            // GetPhoto converts exceptions into a failed status, so this status check, not a try
            // block, decides between the stored and the default image.
            if (data.IsSuccessStatusCode)
            {
                var dataStream = await data.Content.ReadAsInputStreamAsync();

                downloader.SetSource(dataStream.AsStreamForRead());

                var pictureImage = new Image
                {
                    Width = 691,
                    Height = 336,
                    Stretch = Stretch.UniformToFill,
                    Source = downloader
                };

                ComposeImage(pictureImage, "Shared/ShellContent", filePath);

                uri = new Uri("isostore:/" + filePath, UriKind.Absolute);
            }
            else
            {
                Log.Write("Failed to download picture {0} with response status {1}. Using default tile.", photoLocation, data.StatusCode);
                uri = DefaultPicture();
            }

            return uri;
        }

        /// <summary>
        /// A new HttpClient is created for each call; ResponseContentRead makes the await finish
        /// only after the whole body is buffered, so callers can read the content stream straight
        /// away.
        /// </summary>
        public static async Task<HttpResponseMessage> GetPhoto(Uri photoUri)
        {
            var client = new HttpClient();
            try
            {
                HttpResponseMessage getResponse = await client.GetAsync(photoUri, HttpCompletionOption.ResponseContentRead);
                return getResponse;
            }
            catch (TaskCanceledException e)
            {
                Log.LogImmediateMessage("Photo failed to download in time " + e.Message);
                HttpResponseMessage badResponse = new HttpResponseMessage(HttpStatusCode.ExpectationFailed);
                badResponse.ReasonPhrase = e.Message;
                return badResponse;
            }
            catch (Exception e)
            {
                Log.LogPushNotificationException(e, true);
                HttpResponseMessage badResponse = new HttpResponseMessage(HttpStatusCode.ExpectationFailed);
                badResponse.ReasonPhrase = e.Message;
                return badResponse;
            }
        }

        /// <summary>
        /// Renders only the back faces of a secondary tile: null is passed in SaveTile's front slot
        /// and the chosen control in its back slot, so only the bw and bm images are produced and
        /// SmallBackgroundImage stays null. The resulting data is returned whether or not a tile
        /// with userDeepLinkKey is pinned; only a pinned one is updated.
        /// </summary>
        public static async Task<FacebookShellTileData> UpdateSecondaryTileBackDetails(
            string userId,
            string objectId,
            string messageTag,
            string userDeepLinkKey,
            ToastTypes shellType)
        {
            PageFlipTileControl flipTileBackUserControlElement = null;
            UIElement flipTileUserControlElement = null;

            // Becomes the folder name in SaveElement, so images land under
            // Shared/ShellContent/{userId}_{typeName}; Page is the default and the Group and All
            // cases replace it.
            string typeName = "Page";

            // All renders with GroupFlipTileControl built through its one-argument constructor and
            // files images under Event; every other type not listed returns null, so callers must
            // handle a null result.
            switch (shellType)
            {
                case ToastTypes.All:
                    flipTileUserControlElement = new GroupFlipTileControl(null);
                    typeName = "Event";
                    break;
                case ToastTypes.Group:
                    flipTileUserControlElement = new GroupFlipTileControl();
                    typeName = "Group";
                    break;
                case ToastTypes.Page:
                    flipTileUserControlElement = new PageFlipTileControl();
                    break;

                // remainder of ToastTypes Enum, none of which will have a back of tile.
                default:
                    return null;
            }

            // The model is set to show the back, with the tag as both main and back message;
            // CoverPicture is not set here, and SaveTile only downloads a cover when that property
            // holds a non-blank value.
            FlipTileModel flipTileModel = new FlipTileModel();

            // Creates the back of the wide tile
            flipTileModel.BackMessage = messageTag;
            flipTileModel.IsShowingFront = false;
            flipTileModel.Message = messageTag;
            flipTileModel.Id = objectId;
            flipTileModel.Photo = null;

            var flipTileSource =
                await
                SaveTile(
                    flipTileBackUserControlElement,
                    flipTileUserControlElement,
                    null,
                    flipTileModel,
                    null,
                    typeName,
                    userId,
                    messageTag);

            if (TileSupportService.HasTile(userDeepLinkKey))
            {
                // Passes the wide back image and the (null) small image; title, messages and back
                // background are null, and UpdateFlipTile builds fresh data so BackTitle and
                // BackContent are null as well.
                TileSupportService.UpdateFlipTile(
                    userDeepLinkKey,
                    null,
                    null,
                    null,
                    flipTileSource.WideBackBackgroundImage,
                    null,
                    flipTileSource.SmallBackgroundImage,
                    null);
            }

            return flipTileSource;
        }

        /// <summary>
        /// Builds front and back faces for a pinned page, using a separate PageFlipTileControl for
        /// each so each face renders through its own element, and updates the pinned tile's wide
        /// back and small images plus the count when the tile exists.
        /// </summary>
        public static async Task<FacebookShellTileData> UpdatePageDetails(
            string userId,
            string pageId,
            string pageName,
            string coverPicture,
            Uri pagePicture,
            string userDeepLinkKey,
            string messageTag,
            int count)
        {
            var flipTileBackUserControlElement = new PageFlipTileControl();
            var flipTileUserControlElement = new PageFlipTileControl();

            FlipTileModel flipTileModel = new FlipTileModel();

            flipTileModel.Title = pageName;
            flipTileModel.BackMessage = messageTag;
            flipTileModel.IsShowingFront = true;
            flipTileModel.CoverPicture = coverPicture;
            flipTileModel.Message = string.Empty;
            flipTileModel.Id = pageId;
            flipTileModel.Photo = null;

            int? photoCount = null;

            // Only a positive count is sent: 3 stays 3, while 0 or a negative number becomes null.
            if (count > 0)
            {
                photoCount = count;
            }

            // No profile picture is passed, so SaveTile's overlay bitmap is null and the wide back
            // renders without a profile image; the cover picture set on the model is downloaded
            // inside SaveTile.
            var flipTileSource =
                await
                SaveTile(
                    flipTileUserControlElement,
                    flipTileBackUserControlElement,
                    null,
                    flipTileModel,
                    null,
                    "Page",
                    userId,
                    messageTag);

            if (TileSupportService.HasTile(userDeepLinkKey))
            {
                TileSupportService.UpdateFlipTile(
                    userDeepLinkKey,
                    null,
                    null,
                    null,
                    flipTileSource.WideBackBackgroundImage,
                    null,
                    flipTileSource.SmallBackgroundImage,
                    photoCount);
            }

            return flipTileSource;
        }

        private static Uri DefaultPicture()
        {
            return new Uri("/Assets/Tiles/WideTile.png", UriKind.Relative);
        }

        /// <summary>
        /// Loads the absolute cover URL into a 691 by 336 Image; on success it marks the cover
        /// ready and asks ComposeImage to write the user's cover path with a null message, which
        /// leaves the title overlay out of that composition.
        /// </summary>
        private static void DownloadCoverPhoto(string imagePath, string message, string userId, bool updateTile)
        {
            string coverImageTilePath = CoverPhotoPath(userId);

            coverImage = new Image
            {
                Width = 691,
                Height = 336,
                Stretch = Stretch.UniformToFill
            };

            var downloader = new BitmapImage { CreateOptions = BitmapCreateOptions.None };

            // A failed cover resets the tile to its default and clears coverImage, so
            // ComposeImage's null check also blocks any later composition in this run.
            downloader.ImageFailed += (s, e) =>
            {
                SetDefaultTile(userId, message);
                coverImage = null;
                Log.Write("An error occurred while downloading the cover image: " + e.ErrorException);
            };

            downloader.ImageOpened += (s, e) =>
            {
                coverImageDownloaded = true;
                ComposeImage(userId, null, updateTile, coverImageTilePath);
            };

            // A relative or malformed imagePath makes this constructor throw, which
            // GetCoverPhoto's catch turns into the default tile.
            downloader.UriSource = new Uri(imagePath, UriKind.Absolute);
            coverImage.Source = downloader;
        }

        internal static string CoverPhotoPath(string userId)
        {
            // For user "100" this gives Shared/ShellContent/100_CoverPhoto.jpg;
            // ResetPrimaryTileCount builds the same path with its own format string.
            return string.Format("Shared/ShellContent/{0}_CoverPhoto.jpg", userId);
        }

        /// <summary>
        /// Places the image on a canvas and saves it as an image file
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        public static void ComposeImage(Image image, string folder, string filePath)
        {
            // The Canvas is never shown; the WriteableBitmap constructor renders the element tree
            // directly, and a null transform renders it at its own size and position.
            var canvas = new Canvas();

            canvas.Children.Add(image);

            var writeableBitmap = new WriteableBitmap(canvas, null);

            // We write the image in a specific path so we can use it when we create the tile
            IsoStorageFileExtensions.WriteImage(folder, filePath, writeableBitmap);
        }

        /// <summary>
        /// Returns to path of the cover photo, if there isn't a path or the path doesn't exists, returns the default one
        /// </summary>
        public static Uri CoverOrDefaultWideImage(string path)
        {
            // The stored file is used only when it actually exists; otherwise the bundled wide
            // image is returned, unlike CoverOrDefaultMediumImage which returns null.
            if (!string.IsNullOrWhiteSpace(path) && path.FileExists())
            {
                return new Uri("isostore:/" + path, UriKind.Absolute);
            }

            return new Uri("/Assets/Tiles/WideTile.png", UriKind.Relative);
        }

        /// <summary>
        /// Returns to path of the cover photo, if there isn't a path or the path doesn't exists, returns null
        /// </summary>
        public static Uri CoverOrDefaultMediumImage(string path)
        {
            // Same existence check as CoverOrDefaultWideImage, but a missing or blank path gives
            // null so callers can render without a back picture.
            if (!string.IsNullOrWhiteSpace(path) && path.FileExists())
            {
                return new Uri("isostore:/" + path, UriKind.Absolute);
            }

            return null;
        }

        /// <summary>
        /// Reset the notification count on the tile
        /// </summary>
        /// <param name="userId">
        /// The user Id.
        /// </param>
        public static void ResetPrimaryTileCount(string userId)
        {
            // The application tile is always the first entry of ActiveTiles, so this is the
            // primary tile whether or not it is pinned.
            ShellTile primaryTile = ShellTile.ActiveTiles.First();

            if (primaryTile != null)
            {
                if (IsWideTileSupported)
                {
                    string wideCoverImagePath = string.Format(CultureInfo.InvariantCulture, "Shared/ShellContent/{0}_CoverPhoto.jpg", userId);
                    // On wide-capable systems the whole primary tile is rebuilt with an empty tag,
                    // the stored cover (or no picture) and count 0; the task returned by
                    // UpdatePrimaryTileDetails is not awaited, so this method returns before the
                    // rebuild finishes.
                    Deployment.Current.Dispatcher.BeginInvoke(() => UpdatePrimaryTileDetails(primaryTile, userId, string.Empty, CoverOrDefaultMediumImage(wideCoverImagePath), null, 0));
                }
                else
                {
                    // On older systems only Count is set, so the update clears the number without
                    // supplying new images or text.
                    StandardTileData clearCountTileData = new StandardTileData { Count = 0 };

                    primaryTile.Update(clearCountTileData);
                }

                return;
            }
        }

        public static void ComposeImage(string userId, string message, bool updateTile, string filePath)
        {
            try
            {
                // All four conditions must hold, so the first download to finish, or any run where
                // a download failed, passes through without effect.
                if (tileTitleImageDownloaded && coverImageDownloaded && tileTitleImage != null && coverImage != null)
                {
                    var canvas = new Canvas();

                    // Children render in insertion order, so the cover goes in first and the title
                    // image, when added, is drawn on top of it.
                    canvas.Children.Add(coverImage);

                    // DownloadCoverPhoto's handler always passes a null message, so the overlay is
                    // included only when the title image's handler is the one that composes.
                    if (message != null)
                    {
                        canvas.Children.Add(tileTitleImage);
                    }

                    var writeableBitmap = new WriteableBitmap(canvas, null);

                    // We write the image in a specific path so we can use it when we create the tile
                    IsoStorageFileExtensions.WriteImage(string.Empty, filePath, writeableBitmap);

                    // UpdateTileData takes its wide image from wideTileImagePath rather than
                    // filePath, so that field must name the same file for the composed picture to
                    // appear on the tile.
                    if (updateTile)
                    {
                        UpdateTileData(userId, message);
                    }
                    else
                    {
                        ResetPrimaryTileCount(userId);
                    }
                }
            }
            catch (Exception e)
            {
                // Only a run that was meant to update the tile falls back to the default tile; in
                // a count-reset run the error is just logged.
                if (updateTile)
                {
                    SetDefaultTile(userId, message);
                }

                Log.Write("An error occurred when updating the tile image: " + e);
            }
        }

        /// <summary>
        /// Verifies that the cover photo image exists in storage.
        /// </summary>
        /// <returns>
        /// The check cover picture image exists in storage.
        /// </returns>
        public static bool CheckCoverPictureImageExistsInStorage()
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Checks whatever wideTileImagePath currently holds, which SetDefaultTile empties
                // and WideTileImagePath's setter can change.
                return isoStore.FileExists(wideTileImagePath);
            }
        }

        /// <summary>
        /// Updates the Tile content to show the current image
        /// </summary>
        /// <param name="userId">Id of the user to update the primary tile.</param>
        /// <param name="message">
        /// The message to show in the tile.
        /// </param>
        /// <param name="forceUpdate">
        /// The force Update.
        /// </param>
        private static void UpdateTileData(string userId, string message, bool forceUpdate = false)
        {
            // Updates the primary tile only on the targeted OS version; on earlier systems the
            // call does nothing.
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && IsTargetedVersion)
            {
                // The front wide image is always set, either the stored file or the bundled
                // default when the shared path is blank.
                FlipTileData flipTileData = new FlipTileData { WideBackgroundImage = CoverOrDefaultImage(TileSupportService.wideTileImagePath) };

                // The back face is filled only when there is a message or the call is forced; a
                // forced update with an empty message writes the bundled back image with empty or
                // null text.
                if (!string.IsNullOrEmpty(message) || forceUpdate)
                {
                    flipTileData.WideBackBackgroundImage = new Uri("/Assets/TileBackground.png", UriKind.Relative);
                    flipTileData.WideBackContent = message;
                    flipTileData.BackBackgroundImage = new Uri("/Assets/TileBackground.png", UriKind.Relative);
                    flipTileData.BackContent = message;
                    flipTileData.BackTitle = "Facebook";
                }

                try
                {
                    tile.Update(flipTileData);
                }
                catch (Exception ex)
                {
                    Log.Write("Error when updating the tile image " + ex);
                }
            }
        }

        /// <summary>
        /// Builds wide-capable tile data by resolving FlipTileData by name from the Microsoft.Phone
        /// assembly at run time and setting properties through reflection; on systems without wide
        /// support it builds StandardTileData instead. Null is returned when the type or its
        /// parameterless constructor cannot be found.
        /// </summary>
        private static ShellTileData UpdateWindowsPhone7TileData(
            string message,
            Uri backgroundImage,
            Uri wideBackgroundImage,
            bool forceUpdate,
            int? count,
            string title = "Facebook")
        {
            if (IsWideTileSupported)
            {
                Type flipTileType = Type.GetType("Microsoft.Phone.Shell.FlipTileData, Microsoft.Phone");

                if (flipTileType != null)
                {
                    ConstructorInfo cInfo = flipTileType.GetConstructor(new Type[0]); // Get constructor with no paremeters

                    if (cInfo != null)
                    {
                        object instance = cInfo.Invoke(null);

                        if (wideBackgroundImage != null)
                        {
                            SetProperty(instance, "WideBackgroundImage", wideBackgroundImage);
                        }

                        // Example: message "", forceUpdate false and count 2 give data with at
                        // most WideBackgroundImage and Count 2 set; a non-empty message adds back
                        // content and title, and the back images only when a wide image was
                        // supplied.
                        if (!string.IsNullOrEmpty(message) || forceUpdate)
                        {
                            if (wideBackgroundImage != null)
                            {
                                SetProperty(
                                    instance,
                                    "WideBackBackgroundImage",
                                    new Uri("/Assets/TileBackground.png", UriKind.Relative));
                                SetProperty(
                                    instance,
                                    "BackBackgroundImage",
                                    new Uri("/Assets/TileBackground.png", UriKind.Relative));
                                SetProperty(instance, "BackgroundImage", backgroundImage);
                            }

                            SetProperty(instance, "WideBackContent", message);
                            SetProperty(instance, "BackContent", message);
                            SetProperty(instance, "BackTitle", title);
                        }

                        if (count.HasValue)
                        {
                            SetProperty(instance, "Count", count.Value);
                        }

                        // The as-cast yields null if the created object is not a ShellTileData,
                        // and the caller then skips the update.
                        return instance as ShellTileData;
                    }
                }
            }
            else
            {
                StandardTileData tileData = new StandardTileData { Title = title };

                if (count.HasValue)
                {
                    tileData.Count = count.Value;
                }

                if (backgroundImage != null)
                {
                    tileData.BackgroundImage = backgroundImage;
                }

                return tileData;
            }

            return null;
        }

        private static void UpdateWindowsPhone7Tile(
            string message,
            bool forceUpdate,
            int? count,
            ShellTile tile,
            bool isPrimaryTile)
        {
            // The builder is only reached when wide tiles are supported, so this method always
            // sends reflected flip data.
            if (!IsWideTileSupported)
            {
                return;
            }

            Uri backgroundImage = null;
            Uri wideBackgroundImage = null;

            // Only the primary tile gets the bundled wide and standard images; for other tiles
            // both stay null, so the builder sets content and count but no back images.
            if (isPrimaryTile)
            {
                wideBackgroundImage = new Uri("/Assets/Tiles/WideTile.png", UriKind.Relative);
                backgroundImage = new Uri("/Assets/Tiles/FacebookTile.png", UriKind.Relative);
            }

            ShellTileData tileData =
                UpdateWindowsPhone7TileData(
                    message,
                    backgroundImage,
                    wideBackgroundImage,
                    forceUpdate,
                    count);

            // A null result from the builder means nothing could be built and the tile is left as
            // it is.
            if (tileData != null)
            {
                try
                {
                    tile.Update(tileData);
                }
                catch (Exception ex)
                {
                    Log.Write("Error when updating the tile image " + ex);
                }
            }
        }

        /// <summary>
        /// Returns the wide picture or the default one depending on if the path is set
        /// </summary>
        private static Uri CoverOrDefaultImage(string path)
        {
            // Unlike CoverOrDefaultWideImage this does not check that the file exists: any
            // non-blank path such as Shared/ShellContent/1_CoverPhoto.jpg becomes
            // isostore:/Shared/ShellContent/1_CoverPhoto.jpg.
            if (string.IsNullOrWhiteSpace(path))
            {
                return new Uri("/Assets/Tiles/WideTile.png", UriKind.Relative);
            }

            return new Uri("isostore:/" + path, UriKind.Absolute);
        }

        public static bool HasTile(string userDeepLinkKey)
        {
            // A tile is found only when its NavigationUri's original string equals the key
            // exactly, with an ordinal, case-sensitive comparison.
            ShellTile tile = TileWithLink(userDeepLinkKey);
            return tile != null;
        }

        /// <summary>
        /// The cycle tile gets only the small album image and the new count; callers pass the link
        /// of a tile they have just found in ActiveTiles.
        /// </summary>
        private static void UpdateCycleTile(string userDeepLinkKey, int count)
        {
            ShellTile pinnedTile = TileWithLink(userDeepLinkKey);
            CycleTileData newTileData = CreateBasicCycleTileData();
            newTileData.Count = count;
            UpdateTile(pinnedTile, newTileData);
        }

        /// <summary>
        /// Returns false when no tile has this link. The data starts empty, so any image or text
        /// not passed in is sent as null; title replaces the front title only when non-null, while
        /// BackTitle takes the argument even when it is null.
        /// </summary>
        public static bool UpdateFlipTile(string userDeepLinkKey, string title, string message, string messageTag, Uri wideBackgroundImage, Uri backgroundImage, Uri smallBackgroundImage, int? count)
        {
            ShellTile pinnedTile = TileWithLink(userDeepLinkKey);
            if (pinnedTile == null)
            {
                return false;
            }

            var newTileData = CreateBasicFlipTileData();

            if (title != null)
            {
                newTileData.Title = title;
            }

            newTileData.BackTitle = title;
            newTileData.BackContent = message; 
            newTileData.WideBackContent = messageTag; 
            newTileData.SmallBackgroundImage = smallBackgroundImage; 
            newTileData.WideBackBackgroundImage = wideBackgroundImage; 
            newTileData.BackBackgroundImage = backgroundImage; 
            newTileData.Count = count;

            var flipTileData = FlipTileAdapter(newTileData);
            UpdateTile(pinnedTile, flipTileData);
            return true;
        }

        internal static void UpdateFacebookTile(string tileLink, FacebookShellTileData flipTileDataSource)
        {
            // Applies data that was prepared earlier for the tile with the given link, after
            // converting it to the platform's flip tile type.
            ShellTile pinnedTile = TileWithLink(tileLink);
            ShellTileData newTileData = FlipTileAdapter(flipTileDataSource);
            UpdateTile(pinnedTile, newTileData);
        }

        private static void UpdateTile(ShellTile pinnedTile, ShellTileData newTileData)
        {
            try
            {
                // Any failure to update is taken to mean the tile needs the user's attention, so
                // the tile is switched to the unpin prompt.
                pinnedTile.Update(newTileData);
            }
            catch (Exception)
            {
                RequestUserUpdatesTileMessage(pinnedTile);
            }
        }

        public static bool UpdateMessageTile(string userDeepLinkKey, string title, string nameOfPersonWhoSentTheMessage, string message, string messageTag, int count)
        {
            // Returns false when no tile carries this link; otherwise the pinned tile is turned
            // into an iconic tile with the chat icons.
            ShellTile pinnedTile = TileWithLink(userDeepLinkKey);
            if (pinnedTile == null)
            {
                return false;
            }

            // Update the large tile
            var newTileData = CreateBasicIconicTileData();
            // These chat icons replace the default icons from CreateBasicIconicTileData, while the
            // background color set there is kept.
            newTileData.IconImage = new Uri("/Assets/Tiles/ChatTile130-202.png", UriKind.Relative);
            newTileData.SmallIconImage = new Uri("/Assets/Tiles/ChatTile70-110.png", UriKind.Relative);
            UpdateMessageTileData(title, nameOfPersonWhoSentTheMessage, message, messageTag, count, newTileData);
                
            UpdateTile(pinnedTile, newTileData);
            return true;
        }

        private static void UpdateMessageTileData(string title, string nameOfPersonWhoSentTheMessage, string message, string messageTag, int count, IconicTileData newTileData)
        {
            // Title is replaced only when non-null; the three wide content lines are assigned even
            // when null, and a negative count leaves Count unset. UpdateFixedTile, for example,
            // passes null for every text and only the count.
            if (title != null)
            {
                newTileData.Title = title;
            }

            newTileData.WideContent1 = nameOfPersonWhoSentTheMessage;
            newTileData.WideContent2 = message;
            newTileData.WideContent3 = messageTag;
            if (count >= 0)
            {
                newTileData.Count = count;
            }
        }

        private static FacebookShellTileData CreateBasicFlipTileData(Uri wideBackgroundImage = null)
        {
            // WideBackBackgroundImage defaults to null, which leaves every property of the new
            // data empty for the caller to fill.
            var newTileData = new FacebookShellTileData { WideBackBackgroundImage = wideBackgroundImage };
            return newTileData;
        }

        private static IconicTileData CreateBasicIconicTileData()
        {
            // The default icons are placeholders that UpdateMessageTile replaces; the opaque
            // background color is what the iconic tile keeps.
            var newTileData = new IconicTileData
            {
                IconImage = new Uri("/Assets/Tiles/LargeTileIcon.png", UriKind.Relative),
                SmallIconImage = new Uri("/Assets/Tiles/SmallTileIcon.png", UriKind.Relative),
                BackgroundColor = new Color { A = 255, R = 59, G = 89, B = 152 }
            };
            return newTileData;
        }

        private static CycleTileData CreateBasicCycleTileData()
        {
            // Only the small album image is set; UpdateCycleTile adds the count.
            var newTileData = new CycleTileData { SmallBackgroundImage = new Uri("/Assets/Icons/Photo/AlbumTile.png", UriKind.Relative) };
            return newTileData;
        }

        public static ShellTile TileWithLink(string userDeepLinkKey)
        {
            // Returns null when no pinned tile has this exact link, which HasTile and the update
            // methods treat as not pinned.
            var shellTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString == userDeepLinkKey);
            return shellTile;
        }

        public static string GroupTileMessage(string lastMessage, string fromName)
        {
            string message = lastMessage;
            // The sender is formatted in only when both parts are non-blank; otherwise lastMessage
            // is returned as is, including null.
            if (!string.IsNullOrWhiteSpace(lastMessage) && !string.IsNullOrWhiteSpace(fromName))
            {
                message = string.Format(CultureInfo.CurrentCulture, Facebook.Localization.StringLibrary.TileGroupTitleMessageFormat, fromName, lastMessage);
            }
            return message;
        }

        /// <summary>
        /// Fills the sender, tag and picture for an event tile. A post from "Host" whose
        /// DisplayMessage is "See you" gives the tag "Host - See you"; a post with a blank
        /// DisplayMessage uses its Description. The tag then falls back in turn to the event
        /// description when non-blank, the push message, and finally the event name. Without a post
        /// the caller's own tag is kept when it is non-null; facebookEvent must not be null because
        /// its fields are read unconditionally.
        /// </summary>
        public static void MessageFromEventAndPost(string pushMessage, Event facebookEvent, Post lastPost, ref string sender, ref string messageTag, out Uri profilePicture)
        {
            profilePicture = null;
            if (lastPost != null)
            {
                sender = lastPost.FromName;

                if (!string.IsNullOrWhiteSpace(lastPost.DisplayMessage))
                {
                    messageTag = string.Format("{0} - {1}", sender, lastPost.DisplayMessage);
                }
                else
                {
                    messageTag = lastPost.Description;
                }

                sender = lastPost.FromName;

                if (lastPost.Author != null)
                {
                    // The profile picture is set only when the post has an author; otherwise it
                    // stays null.
                    profilePicture = lastPost.Author.UserThumbnailUri;
                }
            }

            string description = null;
            if (!string.IsNullOrWhiteSpace(facebookEvent.Description))
            {
                description = facebookEvent.Description;
            }

            messageTag = messageTag ?? description ?? pushMessage ?? facebookEvent.Name;
        }

        public static async Task UpdatePrimaryTileDetails(
            ShellTile primaryTile,
            string userId,
            string messageTag,
            Uri backPicture,
            Uri profilePicture,
            int count)
        {
            // The returned task completes when this source is set, either by the work finishing or
            // by the timer, so callers wait at most about five seconds even if rendering takes
            // longer.
            var taskCompletionBuiltImages = new TaskCompletionSource<bool>();

            // BeginInvoke takes the async lambda as a void delegate, so nothing awaits it;
            // completion is reported only through the TaskCompletionSource.
            Deployment.Current.Dispatcher.BeginInvoke(
                async () =>
                    {
                        var waitTimer = new DispatcherTimer();
                        waitTimer.Interval = TimeSpan.FromSeconds(5);
                        try
                        {
                            EventHandler handler = null;
                            // The handler stops the timer and unsubscribes itself so it fires at
                            // most once; TrySetResult tolerates the source having been completed
                            // already by the finally block.
                            handler = (o, e) =>
                                {
                                    waitTimer.Stop();
                                    waitTimer.Tick -= handler;
                                    if (!taskCompletionBuiltImages.Task.IsCompleted)
                                    {
                                        taskCompletionBuiltImages.TrySetResult(true);
                                    }
                                };

                            waitTimer.Tick += handler;
                            waitTimer.Start();
                            
                            // Renders the wide and medium primary images; the count given here
                            // overrides whatever SaveTile put in the data before it is adapted and
                            // applied.
                            FacebookShellTileData flipTileSource = await SaveTile(userId, messageTag, backPicture, profilePicture);
                            flipTileSource.Count = count;
                            ShellTileData newTileData = TileSupportService.FlipTileAdapter(flipTileSource);

                            TileSupportService.UpdateTile(primaryTile, newTileData);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            waitTimer.Stop();
                            taskCompletionBuiltImages.TrySetResult(true);
                        }
                    });
            await taskCompletionBuiltImages.Task;
        }
        /// <summary>
        /// Builds an appropriate set of image tiles for group flip tiles based on defaults
        /// </summary>
        public static async Task<FacebookShellTileData> UpdateGroupDetails(string userId, string groupId, string groupName, Uri profilePicture, string coverPicture, string userDeepLinkKey, string messageTag)
        {
            // Front and back use separate GroupFlipTileControl instances so each face renders
            // through its own element.
            var flipTileBackUserControlElement = new GroupFlipTileControl();
            var flipTileUserControlElement = new GroupFlipTileControl();

            // A blank tag falls back to the group name, so the back face always has text when the
            // name is set.
            if (string.IsNullOrWhiteSpace(messageTag))
            {
                messageTag = groupName;
            }

            FlipTileModel flipTileModel = new FlipTileModel();

            flipTileModel.Title = groupName;
            flipTileModel.BackMessage = messageTag;
            flipTileModel.IsShowingFront = true;
            flipTileModel.CoverPicture = coverPicture;
            flipTileModel.Message = string.Empty;
            flipTileModel.Id = groupId;
            flipTileModel.Photo = null;
            // The profile picture is passed through, so SaveTile uses it as the overlay on the
            // wide back face.
            var flipTileSource =
                await
                SaveTile(
                    flipTileUserControlElement,
                    flipTileBackUserControlElement,
                    null,
                    flipTileModel,
                    profilePicture,
                    "Group",
                    userId,
                    messageTag);

            if (HasTile(userDeepLinkKey))
            {
                // Empty strings, unlike nulls, also replace the front title, so this clears the
                // front title as well as the back texts, while the count is left null.
                UpdateFlipTile(
                    userDeepLinkKey,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    flipTileSource.WideBackBackgroundImage,
                    null,
                    flipTileSource.SmallBackgroundImage,
                    null);
            }

            return flipTileSource;
        }

        /// <summary>
        /// The update event details.
        /// </summary>
        /// <param name="userId">
        /// The user id.
        /// </param>
        /// <param name="facebookEvent">
        /// The facebook event.
        /// </param>
        /// <param name="senderName">
        /// The sender name.
        /// </param>
        /// <param name="profilePicture">
        /// The profile picture.
        /// </param>
        /// <param name="userDeepLinkKey">
        /// The user deep link key.
        /// </param>
        /// <param name="messageTag">
        /// The message tag.
        /// </param>
        /// <returns>
        /// A task being completed with the resulting Flip Tile Data.
        /// </returns>
        public static async Task<FacebookShellTileData> UpdateEventDetails(
            string userId,
            Event facebookEvent,
            string senderName,
            Uri profilePicture,
            string userDeepLinkKey,
            string messageTag)
        {
            // The SmallFlipTileControl goes into SaveTile's small slot and the second
            // FlipTileUserControl into its back slot, so an event tile gets front, back and 159 by
            // 159 small images.
            var flipTileBackUserControlElement = new SmallFlipTileControl();
            var flipTileUserControlElement = new FlipTileUserControl();
            var smallTileEventUserControlElement = new FlipTileUserControl();

            FlipTileModel flipTileModel = new FlipTileModel();

            flipTileModel.Title = facebookEvent.Name;
            flipTileModel.BackMessage = messageTag;
            // EventDate is only read by controls that implement ISmallTileEventUserControl, which
            // take its day number for display.
            flipTileModel.EventDate = facebookEvent.StartTime;
            flipTileModel.IsShowingFront = true;
            flipTileModel.CoverPicture = facebookEvent.CoverPictureUri;
            flipTileModel.Message = facebookEvent.StartTimeFormatted;
            flipTileModel.Id = facebookEvent.EventId;
            flipTileModel.Photo = null;
            var flipTileSource =
                await
                    SaveTile(
                        flipTileUserControlElement,
                        smallTileEventUserControlElement,
                        flipTileBackUserControlElement,
                        flipTileModel,
                        profilePicture,
                        "Event",
                        userId,
                        messageTag);

            if (HasTile(userDeepLinkKey))
            {
                UpdateFlipTile(
                    userDeepLinkKey,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    flipTileSource.WideBackBackgroundImage,
                    null,
                    flipTileSource.SmallBackgroundImage,
                    null);
            }

            return flipTileSource;
        }

        #region Deep Links

        public static string ThreadLink(string threadId)
        {
            // The exact string built here is what TileWithLink compares against, so a pinned
            // thread tile is found only if it was pinned with this same format.
            string link = string.Format(CultureInfo.InvariantCulture, "/Views/Home.xaml?type=msg&amp;unified_tid={0}", threadId);
            return link;
        }

        public static string EventLink(string objectId)
        {
            // The type value shell_event is what TypeOfTile maps to TileTypes.Event.
            string link = string.Format(CultureInfo.InvariantCulture, "/Views/Home.xaml?type=shell_event&amp;id={0}", objectId);
            return link;
        }

        public static string PageLink(string pageId)
        {
            // TypeOfTile has no case for the shell_page type used here, so page tiles classify as
            // Unknown.
            return string.Format(CultureInfo.InvariantCulture, "/Views/Pages/PageDetail.xaml?type=shell_page&amp;id={0}&PageDetail=FromTile", pageId);
        }

        public static string AlbumLink(string userId, string albumId)
        {
            // The type comes first in the query, which IsAlbum relies on by searching for
            // "?type=shell_album"; for user "7" and album "9" this gives
            // /Views/Album.xaml?type=shell_album&id=9&UserId=7.
            string link = string.Format(CultureInfo.InvariantCulture, "/Views/Album.xaml?type=shell_album&id={0}&UserId={1}", albumId, userId);
            return link;
        }

        public static string GroupLink(string groupId)
        {
            return string.Format(CultureInfo.InvariantCulture, "/Views/Groups/GroupDetail.xaml?id={0}&GroupDetail=FromTile&type=shell_group", groupId);
        }

        internal static ShellTile TileFromId(long id)
        {
            // A tile without an id yields null, which never equals a long, so such tiles are
            // skipped; any tile with a non-numeric id makes the search throw.
            return ShellTile.ActiveTiles.FirstOrDefault(
                t => IdFromShellTile(t) == id && IdFromShellTile(t).HasValue);
        }

        public static long? IdFromShellTile(ShellTile shellTile)
        {
            Uri navigationUri = shellTile.NavigationUri;
            // Only the id query value is used; long.Parse throws FormatException when it is not a
            // whole number. The message link, for example, carries id=2 and gives 2.
            var qsDictionary = navigationUri.QueryStringToDictionary();
            if (qsDictionary.ContainsKey("id"))
            {
                return long.Parse(qsDictionary["id"]);
            }
            return null;
        }

        public static TileTypes TypeOfTile(ShellTile shellTile)
        {
            // The primary tile is recognized by sharing the first active tile's NavigationUri,
            // before any query value is looked at.
            if (ShellTile.ActiveTiles.First().NavigationUri == shellTile.NavigationUri)
            {
                return TileTypes.Primary;
            }

            var qsDictionary = shellTile.NavigationUri.QueryStringToDictionary();
            if (qsDictionary.ContainsKey("type"))
            {
                // Only the four listed type values have a tile type; anything else, including a
                // missing type, is Unknown.
                switch (qsDictionary["type"])
                {
                    case "shell_album":
                        return TileTypes.Album;
                    case "shell_event":
                        return TileTypes.Event;
                    case "shell_group":
                        return TileTypes.Group;
                    case "shell_messages":
                        return TileTypes.Message;
                    default:
                        return TileTypes.Unknown;
                }
            }

            return TileTypes.Unknown;
        }

        public static string MessageLink()
        {
            return "/Views/Jewels.xaml?id=2&Messages=FromTile&type=shell_messages";
        }

        private static void SetProperty(object instance, string name, object value)
        {
            // GetProperty returns null for a missing property and GetSetMethod returns null
            // without a public setter, so either case throws here instead of silently skipping the
            // value.
            MethodInfo setMethod = instance.GetType().GetProperty(name).GetSetMethod();
            setMethod.Invoke(instance, new object[] { value });
        }
        #endregion

        public static Uri SaveElement(
            FrameworkElement canvas,
            string userId,
            string objectType,
            string objectId)
        {
            var flow = new FlowDirectionHelper();
            // The element is rendered with the flow direction FlowDirectionHelper reports, so text
            // lays out in the same direction as the rest of the UI.
            canvas.FlowDirection = flow.FlowDirection;
            // The bitmap takes its size from the element's Width and Height, so those must be set
            // explicitly; Render followed by Invalidate commits the drawn pixels before they are
            // written.
            WriteableBitmap bsMap = new WriteableBitmap((int)canvas.Width, (int)canvas.Height);
            bsMap.Render(canvas, null);
            bsMap.Invalidate();
            // For user "7", type "Page" and object "w-99" the file is
            // Shared/ShellContent/7_Page/w-99_Photo.jpg, returned as
            // isostore:/Shared/ShellContent/7_Page/w-99_Photo.jpg; rendering the same face again
            // overwrites it.
            string path = string.Format("Shared/ShellContent/{0}_{1}", userId, objectType);
            string file = string.Format(path + "/{0}_Photo.jpg", objectId);
            IsoStorageFileExtensions.WriteImage(path, file, bsMap);
            return new Uri("isostore:/" + file, UriKind.Absolute);
        }

        /// <summary>
        /// Update a count and update the appropriate tile found by key
        /// </summary>
        /// <param name="summaryItem">
        /// The summary Item.
        /// </param>
        public static void UpdateTileCountById(KeyValuePair<string, int> summaryItem)
        {
            string key = summaryItem.Key;
            int count = summaryItem.Value;
            // GeneralCount and Messages name the primary and message tiles; any other key is
            // treated as the numeric id of a secondary tile.
            if (key == "GeneralCount" ||
                key == "Messages")
            {
                UpdateFixedTile(key, count);
                return;
            }

            UpdateSecondaryTile(key, count);
        }

        private static void UpdateSecondaryTile(string key, int count)
        {
            // Keys reaching here must parse as a long; anything else throws FormatException.
            long? id = long.Parse(key);
            var shellTile =
                    ShellTile.ActiveTiles.FirstOrDefault(
                        t => IdFromShellTile(t) == id);
            if (shellTile != null)
            {
                // Album tiles are cycle tiles and get only their count; every other matching tile
                // gets a flip update whose only non-null value is the count.
                if (IsAlbum(shellTile.NavigationUri))
                {
                    UpdateCycleTile(shellTile.NavigationUri.OriginalString, count);
                    return;
                }
                else
                {
                    UpdateFlipTile(shellTile.NavigationUri.OriginalString, null, null, null, null, null, null, count);
                }
            }
        }

        private static bool IsAlbum(Uri uri)
        {
            // Matches only when shell_album is the first query parameter, as AlbumLink builds it.
            return uri.OriginalString.Contains("?type=shell_album");
        }

        private static void UpdateFixedTile(string key, int count)
        {
            if (key == "GeneralCount")
            {
                // The first active tile is the primary tile; its count is applied through
                // UpdateFlipTile using its own link, so every other flip property in that update
                // is null.
                var primaryShellTile =
                    ShellTile.ActiveTiles.FirstOrDefault();
                if (primaryShellTile != null)
                {
                    UpdateFlipTile(primaryShellTile.NavigationUri.OriginalString, null, null, null, null, null, null, count);
                    return;
                }
            }
            else
            {
                var messageShellTile =
                    ShellTile.ActiveTiles.FirstOrDefault(
                        t => t.NavigationUri.OriginalString == TileSupportService.MessageLink());
                if (messageShellTile != null)
                {
                    // UpdateMessageTileData ignores the null texts only for the title, and applies
                    // the count only when it is zero or more.
                    UpdateMessageTile(messageShellTile.NavigationUri.OriginalString, null, null, null, null, count);
                }
            }
        }

        private static async Task<BitmapImage> DownloadToBitmap(Uri backPicture)
        {
            // Returns null for a null URI, a missing stored file, a failed download or any
            // exception, so callers must handle a missing bitmap.
            if (backPicture == null)
            {
                return null;
            }

            BitmapImage backgroundImage = null;
            if (backPicture != null)
            {
                try
                {
                    if (backPicture.IsAbsoluteUri)
                    {
                        if (backPicture.Scheme == "isostore")
                        {
                            // Removing the scheme leaves the storage path, for example
                            // isostore:/Shared/ShellContent/a.jpg becomes
                            // /Shared/ShellContent/a.jpg, which is read through the ReadStream
                            // extension.
                            var localFile = backPicture.OriginalString.Replace("isostore:", string.Empty);
                            using (var stream = localFile.ReadStream())
                            {
                                if (stream != null)
                                {
                                    backgroundImage = new BitmapImage
                                    {
                                        CreateOptions
                                            = BitmapCreateOptions.None
                                    };

                                    backgroundImage.SetSource(stream);
                                }
                            }
                        }
                        else
                        {
                            // Any other absolute URI is downloaded; a failed status is logged and
                            // the method returns null.
                            var data = await GetPhoto(backPicture);
                            if (data.IsSuccessStatusCode)
                            {
                                backgroundImage = new BitmapImage
                                {
                                    CreateOptions
                                        = BitmapCreateOptions.None
                                };

                                var dataStream = await data.Content.ReadAsInputStreamAsync();

                                backgroundImage.SetSource(dataStream.AsStreamForRead());
                            }
                            else
                            {
                                Log.LogImmediateMessage(
                                    "Problem download photo status: " + data.StatusCode + " " + data.ReasonPhrase);
                            }
                        }
                    }
                    else
                    {
                        // Relative URIs point at packaged content; setting UriSource only starts
                        // the load, and this method does not wait for it to finish.
                        backgroundImage = new BitmapImage { CreateOptions = BitmapCreateOptions.None };
                        backgroundImage.UriSource = backPicture;
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                }
            }

            return backgroundImage;
        }

        public static async Task<FacebookShellTileData> SaveTile(
            string userId,
            string messageTag,
            Uri backPicture,
            Uri profilePicture)
        {
            // Renders the primary tile: a wide face with the profile picture and a medium face
            // without it, both over the back picture, stored under
            // Shared/ShellContent/{userId}_Primary. For user "7" the wide file is
            // isostore:/Shared/ShellContent/7_Primary/fw-pt_Photo.jpg. The back faces use bundled
            // images and all texts are emptied.
            FlipTileModel flipTileModel = new FlipTileModel();

            // Creates the wide tile
            flipTileModel.Message = messageTag;
            flipTileModel.IsShowingFront = true;
            flipTileModel.Photo = backPicture;
            flipTileModel.Id = "pt";
            // The photo mask is shown only when there is text to lay over the picture.
            flipTileModel.IsShowingPhotoMask = !string.IsNullOrWhiteSpace(messageTag);
            BitmapImage backgroundImage = await DownloadToBitmap(backPicture);

            BitmapImage profileImage = await DownloadToBitmap(profilePicture);

            if (profilePicture != null)
            {
                flipTileModel.IsShowingProfilePicture = true;
            }

            Notification.Controls.PrimaryFlipTile flipTilePrimaryUserControlElement =
                                        new Notification.Controls.PrimaryFlipTile();
            var wideImageFilename = SaveTileImage(
                flipTilePrimaryUserControlElement,
                "fw",
                691,
                userId,
                backgroundImage,
                profileImage,
                flipTileModel,
                "Primary");

            wideImageFilename = SaveTileImage(
                flipTilePrimaryUserControlElement,
                "fw",
                691,
                userId,
                backgroundImage,
                profileImage,
                flipTileModel,
                "Primary");

            // Cleared before rendering the medium face so it shows no profile picture, even when
            // one was supplied for the wide face.
            flipTileModel.IsShowingProfilePicture = false;

            Notification.Controls.PrimaryFlipTile flipTileMDUserControlElement =
                                                    new Notification.Controls.PrimaryFlipTile();

            var mediumImageFileName = SaveTileImage(
                flipTileMDUserControlElement,
                "fm",
                336,
                userId,
                backgroundImage,
                flipTileModel,
                "Primary");
            // SaveTile's caller fills Count afterwards; everything else the primary tile shows is
            // set here.
            var newTileData = CreateBasicFlipTileData();
            newTileData.BackgroundImage = mediumImageFileName;
            newTileData.WideBackgroundImage = wideImageFilename;
            newTileData.WideBackBackgroundImage = new Uri("/Assets/Tiles/WideTile.png", UriKind.Relative);
            newTileData.BackBackgroundImage = new Uri("/Assets/Tiles/FacebookTile.png", UriKind.Relative);
            newTileData.BackTitle = string.Empty;
            newTileData.BackContent = string.Empty;
            newTileData.WideBackContent = string.Empty;
            newTileData.Title = string.Empty;
            return newTileData;
        }

        private static Task<bool> OpenImage(BitmapImage coverPictureBitmap, Uri coverUri)
        {
            // Converts the image events into a task: true once the image opens, false if loading
            // fails; the handlers are attached before UriSource starts the load.
            var imageCompleted = new TaskCompletionSource<bool>();

            coverPictureBitmap.ImageOpened += (s, e) =>
            {
                imageCompleted.SetResult(true);
            };

            coverPictureBitmap.ImageFailed += (s, e) =>
            {
                imageCompleted.SetResult(false);
            };

            coverPictureBitmap.UriSource = coverUri;
            return imageCompleted.Task;
        }

        public static ShellTileData FlipTileAdapter(FacebookShellTileData flipTileDataSource)
        {
            // Copies ten properties one for one, so every value in the source, including nulls and
            // the count, is passed to the platform type as is.
            var flipTileData = new FlipTileData
            {
                BackBackgroundImage = flipTileDataSource.BackBackgroundImage,
                BackContent = flipTileDataSource.BackContent,
                BackgroundImage = flipTileDataSource.BackgroundImage,
                BackTitle = flipTileDataSource.BackTitle,
                SmallBackgroundImage = flipTileDataSource.SmallBackgroundImage,
                Title = flipTileDataSource.Title,
                WideBackBackgroundImage = flipTileDataSource.WideBackBackgroundImage,
                WideBackContent = flipTileDataSource.WideBackContent,
                WideBackgroundImage = flipTileDataSource.WideBackgroundImage,
                Count = flipTileDataSource.Count
            };

            return flipTileData;
        }

        public static async Task<FacebookShellTileData> SaveTile(
            UIElement flipTileUserControlElement,
            UIElement flipTileBackUserControlElement,
            UIElement smallTileEventControlElement,
            FlipTileModel flipTileModel,
            Uri profilePicture,
            string typeName,
            string userId,
            string message)
        {
            // Despite its name, this bitmap holds the downloaded cover picture and is used as the
            // background of every face rendered below.
            BitmapImage profileBitmap = null;
            // A malformed cover URL throws in the Uri constructor and is only logged, as is any
            // download error; a non-success status leaves the bitmap null silently, and the faces
            // render without a cover.
            if (flipTileModel.CoverPicture != null && !string.IsNullOrWhiteSpace(flipTileModel.CoverPicture))
            {
                try
                {
                    flipTileModel.Photo = new Uri(flipTileModel.CoverPicture, UriKind.Absolute);
                    var data = await GetPhoto(flipTileModel.Photo);
                    if (data.IsSuccessStatusCode)
                    {
                        profileBitmap = new BitmapImage { CreateOptions = BitmapCreateOptions.None };

                        var dataStream = await data.Content.ReadAsInputStreamAsync();

                        profileBitmap.SetSource(dataStream.AsStreamForRead());
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                }
            }

            BitmapImage backgroundBitmap = null;

            // The profile picture becomes the overlay on the wide back face only; a null URI gives
            // a null bitmap and no overlay.
            backgroundBitmap = await DownloadToBitmap(profilePicture);

            if (profilePicture != null)
            {
                flipTileModel.IsShowingProfilePicture = true;
            }
            
            FacebookShellTileData newTileData = CreateBasicFlipTileData();

            // The same control renders both the wide and the medium front face; SaveTileImage
            // detaches it from its temporary grid after each save, which lets it be placed in the
            // next one.
            if (flipTileUserControlElement != null)
            {
                var wideImagefilename = SaveTileImage(
                flipTileUserControlElement,
                "w",
                691,
                userId,
                profileBitmap,
                flipTileModel,
                typeName);

                var mediumImageFilename = SaveTileImage(
                    flipTileUserControlElement,
                    "m",
                    336,
                    userId,
                    profileBitmap,
                    flipTileModel,
                    typeName);

                newTileData.WideBackgroundImage = wideImagefilename;
                newTileData.BackgroundImage = mediumImageFilename;
            }

            if (smallTileEventControlElement != null)
            {
                // The small face is rendered square at 159 by 159 and without a background bitmap.
                var smallImageFilename = TileSupportService.SaveTileImage(
                    smallTileEventControlElement,
                    "s",
                    159,
                    userId,
                    null,
                    flipTileModel,
                    typeName);

                newTileData.SmallBackgroundImage = smallImageFilename;
            }

            if (flipTileBackUserControlElement != null)
            {
                // The model is shared and mutated in place: the front faces were rendered before
                // this switch, and the caller's model is left showing the back afterwards.
                flipTileModel.IsShowingFront = false;
                flipTileModel.IsShowingProfilePicture = true;

                var wideBackImagefilename = SaveTileImage(
                    flipTileBackUserControlElement,
                    "bw",
                    691,
                    userId,
                    profileBitmap,
                    backgroundBitmap,
                    flipTileModel,
                    typeName);
                // Turned off before the medium back face, so only the wide back can show the
                // profile picture.
                flipTileModel.IsShowingProfilePicture = false;

                var mediumBackImageFilename = SaveTileImage(
                    flipTileBackUserControlElement,
                    "bm",
                    336,
                    userId,
                    profileBitmap,
                    flipTileModel,
                    typeName);

                newTileData.WideBackBackgroundImage = wideBackImagefilename;
                newTileData.BackBackgroundImage = mediumBackImageFilename;
            }

            return newTileData;
        }

        private static Uri SaveTileImage(
            UIElement flipTileUserControlElement,
            string imagePrefix,
            double width,
            string userId,
            BitmapImage backgroundImage,
            FlipTileModel flipTileModel,
            string folderName)
        {
            return SaveTileImage(
                flipTileUserControlElement,
                imagePrefix,
                width,
                userId,
                backgroundImage,
                null,
                flipTileModel,
                folderName);
        }

        private static Uri SaveTileImage(
            UIElement flipTileUserControlElement,
            string imagePrefix,
            double width,
            string userId,
            BitmapImage backgroundImage,
            BitmapImage profileImage,
            FlipTileModel flipTileModel,
            string folderName)
        {
            // Widths map to sizes and text styles: 691 gives 691 by 336 with the wide style, 336
            // gives 336 by 336 with the medium style, and 159 gives 159 by 159, which also gets
            // the wide style.
            double height = 336;
            if (width == 159)
            {
                height = 159;
            }

            var flipTileUserControl = flipTileUserControlElement as IFlipTileUserControl;
            if (flipTileUserControl != null)
            {
                flipTileUserControl.SetImage(backgroundImage);
                // A missing profile bitmap switches the flag off on the shared model, so later
                // faces from the same model also start without a profile picture.
                if (profileImage == null)
                {
                    flipTileModel.IsShowingProfilePicture = false;
                }
                flipTileUserControl.SetProfileImage(profileImage);
                if (width == 336)
                {
                    flipTileUserControl.SetTextStyle("medium");
                }
                else
                {
                    flipTileUserControl.SetTextStyle("wide");
                }
            }

            var userControl = flipTileUserControlElement as IDataContext;
            if (userControl != null)
            {
                // The model becomes the control's data context, so bound text reflects whatever
                // flags the caller set on it just before this render.
                flipTileUserControl.DataContext = flipTileModel;
            }

            var tileEvent = flipTileUserControlElement as ISmallTileEventUserControl;
            if (tileEvent != null)
            {
                // Uses the Day component of the event date as text; for the 9th of a month this is
                // "9".
                tileEvent.DayOfWeek = flipTileModel.EventDate.Day.ToString();
            }

            // The temporary grid is never shown; Measure, Arrange and UpdateLayout lay it out at
            // the exact tile size so it renders correctly off-screen.
            var grid = new Grid { Width = width, Height = height };
            grid.Children.Add(flipTileUserControlElement);
            grid.Measure(new Size(width, height));
            grid.Arrange(new System.Windows.Rect(0, 0, width, height));
            grid.UpdateLayout();
            MitigateAgainstBlackTile(width, height, grid);

            // The file name joins the prefix and the model's id, for example "w" and "123" give
            // w-123_Photo.jpg in the type folder.
            var location = TileSupportService.SaveElement(grid, userId, folderName, imagePrefix + "-" + flipTileModel.Id);

            // Detaching the control here lets the same element be added to the next grid, since an
            // element can have only one parent.
            grid.Children.Remove(flipTileUserControlElement);
            return location;
        }

        /// <summary>
        /// The WP 8.1 SDK for the dense (Fremont 720) window size produces black tiles. This is a hack documented at http://msdn.microsoft.com/library/dn630456(v=vs.105).aspx
        /// </summary>
        private static void MitigateAgainstBlackTile(double width, double height, Grid grid)
        {
            // Repeats layout while either actual dimension is still zero, at most five times with
            // a blocking 250 ms wait each, so the calling thread can be held for about 1.25
            // seconds. If the grid is still empty after the last try, rendering goes ahead anyway.
            var gridUpdateIterationCount = 0;
            while ((grid.ActualWidth == 0 || grid.ActualHeight == 0) && gridUpdateIterationCount < 5)
            {
                grid.Measure(new Size(width, height));
                grid.Arrange(new System.Windows.Rect(0, 0, width, height));
                grid.UpdateLayout();
                Task.Delay(250).Wait();
                gridUpdateIterationCount++;
            }
        } 
    }
}
