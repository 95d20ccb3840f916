using System;
using System.Linq;
using Windows.Storage.Streams;
using Windows.Phone.SocialInformation;
using Facebook.Services;

namespace Facebook.Helpers
{
    public static class PeopleHubHelper
    {
        /// <summary>
        /// Invalidate the news feed and profile.
        /// </summary>
        /// <remarks>This method will cause the SocialManager to return the
        /// messages for requested feed types even if we are requesting the feed
        /// with date filtering.</remarks>
        public static async void InvalidateFeed(string userId)
        {
            if (AppAndUserSettings.UserSettings.SocialIntegration == false)
                return;

            try
            {
                await SocialManager.MarkFeedAsStaleAsync(userId, FeedType.Contact);

                if (userId == AppAndUserSettings.AppSettings.CurrentUserId)
                {
                    await SocialManager.MarkFeedAsStaleAsync(userId, FeedType.Dashboard);

                    await SocialManager.MarkFeedAsStaleAsync(userId, FeedType.Home);
                }
            }
            catch (ArgumentException ex)
            {
                Log.Write("InvalidateFeed failed: " + ex.ToString());
            }
            catch (Exception ex)
            {
                Log.Write("InvalidateFeed failed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Update the comment count for the specified feed.
        /// </summary>
        /// <param name="id">Include what is necessary to differentiate it from other feeds.</param>
        public static async void UpdateCommentCount(string id, int count)
        {
            if (AppAndUserSettings.UserSettings.SocialIntegration == false)
                return;

            try
            {
                await SocialManager.UpdateReactionDisplayCountAsync(id, count);
            }
            catch (Exception ex)
            {
                Log.Write("UpdateCommentCount failed: " + ex.ToString());
            }
        }
    }
}
