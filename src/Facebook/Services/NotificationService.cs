namespace Facebook.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Facebook.Notification;

    using Microsoft.Phone.Shell;

    /// <summary>
    /// Puts the unseen notification and message counts on the pinned tiles.
    /// </summary>
    public static class NotificationService
    {
        /// <summary>
        /// Asks for the unseen objects and sets the count of the primary tile, the messages tile and each
        /// secondary tile whose object has unseen notifications.
        /// </summary>
        public static async Task UpdateTileCounts()
        {
            AppAndUserSettings.Load();
            if (AppAndUserSettings.UserSettings == null || !AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                return;
            }

            var tileIds = new List<long>();
            foreach (ShellTile tile in ShellTile.ActiveTiles.Skip(1).Where(t => t.NavigationUri.OriginalString != TileSupportService.MessageLink()))
            {
                try
                {
                    long? id = TileSupportService.IdFromShellTile(tile);
                    if (id.HasValue)
                    {
                        tileIds.Add(id.Value);
                    }
                }
                catch (FormatException)
                {
                }
            }

            bool hasMessageTile = TileSupportService.HasTile(TileSupportService.MessageLink());
            var summary = await new DataService().NotificationSummary(tileIds, hasMessageTile);
            if (summary == null || summary.Summary == null)
            {
                return;
            }

            foreach (KeyValuePair<string, int> summaryItem in summary.Summary)
            {
                try
                {
                    TileSupportService.UpdateTileCountById(summaryItem);
                }
                catch (Exception ex)
                {
                    Log.Write("Error when updating the tile count of " + summaryItem.Key + ": " + ex);
                }
            }
        }
    }
}
