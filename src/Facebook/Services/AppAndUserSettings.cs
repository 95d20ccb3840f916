/*
 * Holds the app-wide and current-user settings in static fields. Both are read from application
 * settings storage on first access and written back by Save. App settings are stored under
 * app.settings, and each user's settings under a key built from that user's id. Load also migrates
 * older user settings and passes both objects to FacebookData.Current.StartService.
 */
using Facebook.Data;
using Facebook.Extensions;

namespace Facebook.Services
{
    public class AppAndUserSettings
    {
        private static AppSettings appSettings;

        /// <summary>
        /// The first read runs Load, which also starts the data service; UserSettings works the
        /// same way.
        /// </summary>
        public static AppSettings AppSettings
        {
            get
            {
                if (appSettings == null)
                    Load();

                return appSettings;
            }
        }

        private static UserSettings userSettings;

        public static UserSettings UserSettings
        {
            get
            {
                if (userSettings == null)
                    Load();

                return userSettings;
            }
        }

        public static void Load()
        {
            // A missing current user id or a missing per-user entry yields fresh user settings,
            // while the stored app settings are kept.
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("app.settings", out appSettings))
            {
                if (string.IsNullOrEmpty(appSettings.CurrentUserId) || !IsoStorageFileExtensions.TryGetApplicationSettingsValue(string.Format("user.{0}.settings", appSettings.CurrentUserId), out userSettings))
                {
                    Log.Write("current user: " + appSettings.CurrentUserId);
                    userSettings = new UserSettings();
                }
                else
                { 

                    // Below version 4 the token sits in AccessToken. It is moved to
                    // DecryptedAccessToken, AccessToken is emptied, and the result is written
                    // back, so this runs once per user. Without a token, the settings are replaced
                    // in memory only.
                    if (UserSettings.UserSettingsVersion < 4)
                    {
                        if (UserSettings.AccessToken == null)
                        {
                            Log.Write("no access token");
                            userSettings = new UserSettings();
                        }
                        else
                        {
                            Log.Write("settings are ok");
                            UserSettings.DecryptedAccessToken = UserSettings.AccessToken;
                            UserSettings.UserSettingsVersion = 4;
                            UserSettings.AccessToken = string.Empty;
                            IsoStorageFileExtensions.SetApplicationSettingsValue(string.Format("user.{0}.settings", appSettings.CurrentUserId), UserSettings);
                        }
                    }
                }
            }
            else
            {
                Log.Write("AppSettings not found");
                appSettings = new AppSettings();
                userSettings = new UserSettings();
            }

            FacebookData.Current.StartService(userSettings, appSettings, null);
        }

        /// <summary>
        /// Loads the logged-in user's stored settings, or creates new ones, then overwrites the
        /// session values and token and marks them version 4 so Load will not migrate them. Nothing
        /// is written to storage here, and reading AppSettings may run Load first.
        /// </summary>
        public static void LoadUserSettings(string sessionKey, string sessionSecret, string accessToken, string loggedInUserId)
        {
            if (AppAndUserSettings.AppSettings != null && !string.IsNullOrEmpty(loggedInUserId) && !string.IsNullOrEmpty(accessToken))
            {
                if (!IsoStorageFileExtensions.TryGetApplicationSettingsValue(string.Format("user.{0}.settings", loggedInUserId), out userSettings))
                {
                    Log.Write("IsoStore not found in LoadUserSettings");
                    userSettings = new UserSettings();
                }

                userSettings.UserSettingsVersion = 4;
                userSettings.SessionKey = sessionKey;
                userSettings.SessionSecret = sessionSecret;
                userSettings.DecryptedAccessToken = accessToken;
            }
            else
            {
                Log.Write("settings not present in LoadUserSettings");
                if (appSettings == null)
                    appSettings = new AppSettings();
                userSettings = new UserSettings();
            }
        }

        /// <summary>
        /// User settings are written only when CurrentUserId is set, which LoadUserSettings does
        /// not do.
        /// </summary>
        public static void Save()
        {
            IsoStorageFileExtensions.SetApplicationSettingsValue("app.settings", appSettings);
            if (!string.IsNullOrEmpty(appSettings.CurrentUserId))
                IsoStorageFileExtensions.SetApplicationSettingsValue(string.Format("user.{0}.settings", appSettings.CurrentUserId), userSettings);
        }


        public static void CacheLoad()
        {
            Load();
        }

        /// <summary>
        /// Replaces the user settings in memory only; the stored copy stays until Save is called.
        /// </summary>
        public static void ClearUserSettings()
        {
            Log.Write("clearing setting");
            userSettings = new UserSettings();
        }

    }
}
