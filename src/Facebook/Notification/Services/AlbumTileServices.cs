/*
 * For each pinned tile of album type, reads the album id from the tile and fetches the album's
 * photos. It then downloads up to MaxCycleImages photo sources to local copies and sets them as
 * the tile's cycle images. CanUpdateAlbumTiles checks that settings exist, the user has logged in
 * and at least one album tile is pinned. A failure on one tile is logged, and the loop goes on
 * with the next tile.
 */
namespace Facebook.Notification.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Facebook.Models;
    using Facebook.Services;

    using Microsoft.Phone.Shell;

    /// <summary>
    /// Keeps the pinned album tiles cycling through the album's latest photos.
    /// </summary>
    public class AlbumTileServices
    {
        /// <summary>
        /// Photos without a source are dropped before this cap applies, so 12 photos with 3 empty
        /// sources give 9 images.
        /// </summary>
        private const int MaxCycleImages = 9;

        public static bool CanUpdateAlbumTiles()
        {
            // The checks short-circuit, so the tile scan only runs once settings exist and a login
            // has happened.
            return AppAndUserSettings.UserSettings != null
                && AppAndUserSettings.UserSettings.HasLoggedIn
                && AlbumTiles().Any();
        }

        public async Task UpdateAlbumTiles()
        {
            // One data service is reused for every tile.
            var dataService = new DataService();
            foreach (ShellTile tile in AlbumTiles())
            {
                try
                {
                    // Tiles whose id cannot be read are skipped.
                    long? albumId = TileSupportService.IdFromShellTile(tile);
                    if (!albumId.HasValue)
                    {
                        continue;
                    }

                    var album = await dataService.GetPhotosForAlbum(albumId.Value.ToString());
                    if (album == null || album.Photos == null || album.Photos.Data == null)
                    {
                        continue;
                    }

                    var images = new List<Uri>();
                    foreach (Photo photo in album.Photos.Data.Where(p => !string.IsNullOrEmpty(p.Source)).Take(MaxCycleImages))
                    {
                        // Photos are downloaded one at a time, and the local Uri, not the web one,
                        // goes into the cycle list.
                        images.Add(await TileSupportService.DownloadPhotoToLocal(photo.PhotoId, new Uri(photo.Source, UriKind.Absolute)));
                    }

                    // With no image at all, the tile keeps its old data.
                    if (images.Count > 0)
                    {
                        tile.Update(new CycleTileData
                        {
                            CycleImages = images,
                            SmallBackgroundImage = new Uri("/Assets/Icons/Photo/AlbumTile.png", UriKind.Relative)
                        });
                    }
                }
                catch (Exception ex)
                {
                    // The exception only ends this tile's update.
                    Log.Write("Error when updating an album tile " + ex);
                }
            }
        }

        private static IEnumerable<ShellTile> AlbumTiles()
        {
            // ToList takes a snapshot of the pinned tiles as they are at the time of the call.
            return ShellTile.ActiveTiles.Where(t => TileSupportService.TypeOfTile(t) == TileTypes.Album).ToList();
        }
    }
}
