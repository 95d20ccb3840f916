/*
 * Drops a user's app-notification cache from both device storage and the in-memory Cache under the
 * same "AppNotifications_{userId}" key; any exception is caught and ignored, so the call never
 * throws.
 */
using System;
using Facebook.Extensions;
using Facebook.Services;

namespace Facebook.Common.Helpers
{
    public static class CacheHelper
    {
        public static void InvalidateNotificationsCache(string loggedInUserId)
        {            
            try
            {
                string fileName = String.Format("AppNotifications_{0}", loggedInUserId);
                IsoStorageFileExtensions.DeleteCache(fileName, loggedInUserId);

                Cache.Current.Invalidate(String.Format("AppNotifications_{0}", loggedInUserId));
            }
            catch (Exception ex)
            {

            }
        }
    }
}
