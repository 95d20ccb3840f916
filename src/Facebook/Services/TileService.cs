namespace Facebook.Services
{
    using System;
    using System.Linq;

    using Microsoft.Phone.Shell;

    /// <summary>
    /// The primary and secondary tiles as the view models and the sign-out see them.
    /// </summary>
    public static class TileService
    {
        private const string DefaultTitle = "Facebook";

        /// <summary>
        /// Downloads the user's cover photo and puts it with the status message on the primary tile.
        /// </summary>
        public static void UpdatePrimaryTile(string message, string coverPhotoSource, string userId)
        {
            TileSupportService.WideTileImagePath = TileSupportService.CoverPhotoPath(userId);
            TileSupportService.UpdatePrimaryTile(message, coverPhotoSource, userId, true);
        }

        /// <summary>
        /// Puts the message on the primary tile with the cover photo already stored for the user.
        /// </summary>
        public static void RefreshTileData(string message, string userId)
        {
            ShellTile primaryTile = ShellTile.ActiveTiles.FirstOrDefault();
            if (primaryTile == null || !HeadlessAuthenticationService.Instance.HasUserLoggedIn)
            {
                return;
            }

            TileSupportService.WideTileImagePath = TileSupportService.CoverPhotoPath(userId);
            var tileData = new FlipTileData
            {
                Title = DefaultTitle,
                WideBackgroundImage = TileSupportService.CoverOrDefaultWideImage(TileSupportService.WideTileImagePath)
            };

            if (!string.IsNullOrEmpty(message))
            {
                tileData.BackTitle = DefaultTitle;
                tileData.BackContent = message;
                tileData.WideBackContent = message;
                tileData.BackBackgroundImage = new Uri("/Assets/TileBackground.png", UriKind.Relative);
                tileData.WideBackBackgroundImage = new Uri("/Assets/TileBackground.png", UriKind.Relative);
            }

            try
            {
                primaryTile.Update(tileData);
            }
            catch (Exception ex)
            {
                Log.Write("Error when refreshing the primary tile " + ex);
            }
        }

        /// <summary>
        /// Puts the primary tile back to the app's defaults, so it shows nothing of the signed-out user.
        /// </summary>
        public static void UnRegisterPrimaryTileWithCurrentUser()
        {
            TileSupportService.WideTileImagePath = string.Empty;
            ShellTile primaryTile = ShellTile.ActiveTiles.FirstOrDefault();
            if (primaryTile == null)
            {
                return;
            }

            try
            {
                primaryTile.Update(new FlipTileData
                {
                    Title = DefaultTitle,
                    Count = 0,
                    BackTitle = string.Empty,
                    BackContent = string.Empty,
                    WideBackContent = string.Empty,
                    BackgroundImage = new Uri("/Assets/Tiles/FacebookTile.png", UriKind.Relative),
                    WideBackgroundImage = new Uri("/Assets/Tiles/WideTile.png", UriKind.Relative),
                    BackBackgroundImage = new Uri(string.Empty, UriKind.Relative),
                    WideBackBackgroundImage = new Uri(string.Empty, UriKind.Relative)
                });
            }
            catch (Exception ex)
            {
                Log.Write("Error when resetting the primary tile " + ex);
            }
        }

        /// <summary>
        /// Resets the primary tile and removes the pinned secondary tiles (albums, events, groups, pages, messages).
        /// </summary>
        public static void ClearAllTiles()
        {
            UnRegisterPrimaryTileWithCurrentUser();
            foreach (ShellTile tile in ShellTile.ActiveTiles.Skip(1).ToList())
            {
                try
                {
                    tile.Delete();
                }
                catch (Exception ex)
                {
                    Log.Write("Error when removing a secondary tile " + ex);
                }
            }
        }
    }
}
