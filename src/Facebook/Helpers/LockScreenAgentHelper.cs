/*
 * Keeps the app's phone lock screen and scheduled background agent in step with the signed-in
 * user. Static handlers for login and logout start the agent or tear it down. StartAgent removes
 * any periodic task, then (when the app owns the lock screen) refreshes the stored photo URI queue
 * and regenerates images, updates album tiles and re-registers the periodic task. URI downloads
 * and image generation are throttled by per-user timestamps in application settings. Those
 * timestamps are written only after the matching step got far enough to succeed.
 */
namespace Facebook.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.Helpers;
    using Extensions;
    using Facebook.Models;
    using Facebook.Notification.Services;
    using Facebook.Services;
    using Microsoft.Phone.Scheduler;
    using Windows.Phone.System.UserProfile;
    using FacebookCommon = Facebook.Common.Constants;

    public class LockScreenAgentHelper
    {
        private const string AgentDescription = "Scheduled task to update lock screen from Facebook app.";
        private const string AgentName = "IncomingAndKeepAliveAgentAndLockScreen";
        private const string PreviousAgentName = "Facebook.LockScreenAgent";

        /// <summary>
        /// Runs once, on first use of the class, so login and logout only reach these handlers
        /// after something has touched LockScreenAgentHelper.
        /// </summary>
        static LockScreenAgentHelper()
        {
            FacebookData.Current.LoggedIn += OnLogin;
            FacebookData.Current.LoggedOut += OnLogOut;
        }

        /// <summary>
        /// Removal comes first, so an exit for a logged-out user still leaves no periodic task
        /// registered. The force flags bypass the interval checks in DownloadPhotoUris and
        /// GenerateImages. URIs are downloaded before images are generated, so generation can work
        /// from the refreshed queue.
        /// </summary>
        public static async Task StartAgent(bool forceGenerateImages, bool updateLockScreenImage, bool forceDownloadPhotoUris)
        {
            RemoveAgent();

            if (AppAndUserSettings.UserSettings == null || !AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                return;
            }

            if (LockScreenManager.IsProvidedByCurrentApplication)
            {
                await DownloadPhotoUris(forceDownloadPhotoUris);
                GenerateImages(forceGenerateImages, updateLockScreenImage);
            }

            if (AlbumTileServices.CanUpdateAlbumTiles())
            {
                new AlbumTileServices().UpdateAlbumTiles();
            }

            var currentAgent = ScheduledActionService.Find(AgentName) as PeriodicTask;
            if (currentAgent == null)
            {
                var agent = new PeriodicTask(AgentName);
                agent.Description = AgentDescription;
                try
                {
                    ScheduledActionService.Add(agent);
                    LaunchForTest();
                }
                catch (InvalidOperationException ex)
                {
                    // Only these two scheduler messages are swallowed. Any other
                    // InvalidOperationException propagates to the caller; OnLogin catches and logs
                    // it.
                    if (ex.Message.Contains("BNS Error: The action is disabled")
                        || ex.Message.Contains(
                            "BNS Error: The maximum number of ScheduledActions of this type have already been added."))
                    {
                        return;
                    }

                    throw;
                }
                catch (SchedulerServiceException)
                {
                    return;
                }
            }
            else
            {
                LaunchForTest();
            }
        }

        /// <summary>
        /// The appSettingsKey argument is a format string whose {0} becomes the current user id,
        /// giving each user their own timestamp. The method returns false when the cache or user
        /// settings are missing or nobody is logged in. It returns true when no timestamp is stored
        /// yet. Example: with a one-hour interval and a stored time 90 minutes ago, 90 &gt; 60
        /// gives true.
        /// </summary>
        private static bool CheckIfIntervalExceeded(string appSettingsKey, TimeSpan interval)
        {
            if (Cache.Current != null && AppAndUserSettings.UserSettings != null && AppAndUserSettings.UserSettings.HasLoggedIn)
            {
                string key = string.Format(appSettingsKey, AppAndUserSettings.AppSettings.CurrentUserId);

                DateTime lastOperationCompletedDate;
                if (key.TryGetApplicationSettingsValue(out lastOperationCompletedDate))
                {
                    return DateTime.Now.Subtract(lastOperationCompletedDate) > interval;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Without forcing, this only proceeds once the URI refresh interval has passed.
        /// </summary>
        private static async Task DownloadPhotoUris(bool forceDownloadUris)
        {
            if (!forceDownloadUris && !ShouldDownloadImageUris())
            {
                return;
            }

            var repository = new LockScreenRepository();
            var lockScreen = repository.Load();

            if (lockScreen == null)
            {
                return;
            }

            string query = string.Empty;

            switch (lockScreen.AlbumType)
            {
                case LockScreenAlbumType.LockScreenAllAlbums:
                case LockScreenAlbumType.LockScreenCustom:
                case LockScreenAlbumType.FriendPhotos:
                case LockScreenAlbumType.CustomAlbums:
                case LockScreenAlbumType.Individual:
                case LockScreenAlbumType.Group:
                    // With no album selected, the lock screen falls back to the default image. The
                    // method returns before saving, so the timestamp stays unset and the next call
                    // tries again.
                    if (!lockScreen.Albums.Any(a => a.Selected))
                    {
                        var generator = new LockScreenImageGenerator();
                        generator.SetLockscreenToDefaultImage();
                        return;
                    }

                    var selectedAlbumIds = lockScreen.Albums.Where(album => album.Selected).Select(a => a.Id).ToList();
                    query = FqlQueries.GetPhotoUris(selectedAlbumIds);
                    break;
                case LockScreenAlbumType.LockScreenPhotosOfMe:
                case LockScreenAlbumType.YourPhotos:
                case LockScreenAlbumType.All:
                    // These types query the current user's own photos, capped at 500 by the
                    // argument.
                    query = FqlQueries.GetPhotoUrisOfX(AppAndUserSettings.AppSettings.CurrentUserId, 500);
                    break;
            }

            var photoUris = await DownloadPhotoUrisRandom(query);

            // A null result means the query failed and was logged. The stored queue and timestamp
            // are left unchanged, so a later call retries.
            if (photoUris == null)
            {
                return;
            }

            lockScreen.PhotosWebUris = new Queue<Uri>(photoUris);

            repository.Save(lockScreen);
            string lastUrisDownloadedKey =
                string.Format("LockScreenUrisDownloadedOn_{0}", AppAndUserSettings.AppSettings.CurrentUserId);

            // This key must match the format used by ShouldDownloadImageUris, or the throttle
            // never sees it.
            lastUrisDownloadedKey.SetApplicationSettingsValue(DateTime.Now);
        }

        /// <summary>
        /// Returns null on any exception rather than throwing, and DownloadPhotoUris treats null as
        /// "keep the old queue".
        /// </summary>
        private static async Task<IEnumerable<Uri>> DownloadPhotoUrisRandom(string query)
        {
            List<Photo> photos = null;
            IEnumerable<Uri> lockScreenPhotoUris = null;

            try
            {
                photos = await FacebookData.Current.Query<List<Photo>>(query);

                var photoUris = photos.Select(p => p.PhotoThumbnailUriLarge);

                var rand = new Random();
                // Sorting by one random key per element shuffles the URIs. The ordering is
                // deferred and runs when the caller builds the Queue from it.
                lockScreenPhotoUris = photoUris.OrderBy(u => rand.Next());
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }

            return lockScreenPhotoUris;
        }

        private static void GenerateImages(bool forceGenerateImages, bool updateLockscreenImage)
        {
            var imageGenerator = new LockScreenImageGenerator();

            if (!forceGenerateImages)
            {
                if (!ShouldGenerateLockScreenImages())
                {
                    return;
                }
            }

            // Old images are purged before the first new one is generated.
            imageGenerator.PurgeImages();

            // Only one image is made here; GenerateRemainingImages is handed over as the callback
            // for the rest.
            imageGenerator.GenerateSingleImage(updateLockscreenImage, GenerateRemainingImages);

            // The timestamp is recorded as soon as GenerateSingleImage returns, and uses the same
            // key format as ShouldGenerateLockScreenImages.
            string appSettingsKey = string.Format("LockScreenImageGeneratedOn_{0}", AppAndUserSettings.AppSettings.CurrentUserId);

            appSettingsKey.SetApplicationSettingsValue(DateTime.Now);
        }

        private static void GenerateRemainingImages()
        {
            var imageGenerator = new LockScreenImageGenerator();
            imageGenerator.CreateImages(5);
        }

        /// <summary>
        /// Only acts when this app is the lock screen provider; otherwise the agent is left
        /// registered after logout.
        /// </summary>
        private static void OnLogOut(object sender, EventArgs e)
        {
            if (LockScreenManager.IsProvidedByCurrentApplication)
            {
                RemoveAgent();
                var imageGenerator = new LockScreenImageGenerator();
                imageGenerator.SetLockscreenToDefaultImage();
            }
        }

        private static void LaunchForTest()
        {
        }

        /// <summary>
        /// Being async void, any exception other than InvalidOperationException escapes with no
        /// caller to observe it.
        /// </summary>
        private static async void OnLogin(object sender, EventArgs e)
        {
            if (LockScreenManager.IsProvidedByCurrentApplication)
            {
                try
                {
                    await StartAgent(forceGenerateImages: true, updateLockScreenImage: true, forceDownloadPhotoUris: true);
                }
                catch (InvalidOperationException ex)
                {
                    Log.Write(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Removes the first PeriodicTask of any name, not just AgentName, and discards every
        /// exception, so a failed removal is silent.
        /// </summary>
        private static void RemoveAgent()
        {
            try
            {
                var periodicTask = ScheduledActionService.GetActions<PeriodicTask>().FirstOrDefault();
                if (periodicTask != null)
                {
                    ScheduledActionService.Remove(periodicTask.Name);
                }
            }
            catch
            {
            }
        }

        private static bool ShouldDownloadImageUris()
        {
            return CheckIfIntervalExceeded("LockScreenUrisDownloadedOn_{0}", FacebookCommon.LockScreenImageUriRefreshTimeSpan);
        }

        private static bool ShouldGenerateLockScreenImages()
        {
            return CheckIfIntervalExceeded("LockScreenImageGeneratedOn_{0}", FacebookCommon.LockScreenImageGenerationInterval);
        }
    }
}
