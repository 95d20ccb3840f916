/*
 * Loads the app settings and the current user's settings from isolated storage into static fields
 * that every caller shares, then starts the data service with them. The getters run Load the first
 * time they are read. Load also moves an older saved access token into its decrypted field.
 * LoadUserSettings puts new session credentials into the in-memory user settings. Save writes both
 * back, so any change here is lost unless Save runs afterwards.
 */
using System;
using Facebook.Data;
using Facebook.Extensions;

namespace Facebook.Notification.BackgroundSupport.Services
{
    public class AppAndUserSettings
    {
        /// <summary>
        /// Both fields stay null until Load or LoadUserSettings runs, and these methods replace
        /// them together.
        /// </summary>
        private static AppSettings appSettings;
        private static UserSettings userSettings;

        public static AppSettings AppSettings
        {
            // On first read this calls Load, so it can read storage and start the data service as
            // a side effect.
            get
            {
                if (appSettings == null)
                {
                    AppAndUserSettings.Load();
                }
                return appSettings;
            }
        }

        public static UserSettings UserSettings
        {
            get
            {
                if (userSettings == null)
                {
                    AppAndUserSettings.Load();
                }
                return AppAndUserSettings.userSettings;
            }
        }

        public static void Load()
        {
            //
            // THIS SECTION IS IMPORTANT TO THE INTERNAL PROTECTED STORAGE FILES
            //

            // Read the app and user settings on the first load
            // If they do not exist (in the case of a first time user) create them
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue<AppSettings>("app.settings", out appSettings))
            {
                // Read the user settings second.  If there is no user settings available for the last saved
                // application settings user, create an empty one.
                if (String.IsNullOrEmpty(appSettings.CurrentUserId) || !IsoStorageFileExtensions.TryGetApplicationSettingsValue("user." + appSettings.CurrentUserId + ".settings", out userSettings))
                {
                    // With no current user, or no stored file for that user, the user settings
                    // start empty, so after Load userSettings is never null.
                    userSettings = new UserSettings();
                }
                else
                {
                    //get rid of the encrypted settings
                    if (userSettings.UserSettingsVersion < 4)
                    {
                        // Migration for settings below version 4: the stored token moves into
                        // DecryptedAccessToken and AccessToken is cleared. The result is saved at
                        // once under the same key. Because the version becomes 4, for example
                        // going from 3 to 4, the next Load skips this step.
                        userSettings.DecryptedAccessToken = userSettings.AccessToken;
                        userSettings.UserSettingsVersion = 4;
                        userSettings.AccessToken = string.Empty;
                        IsoStorageFileExtensions.SetApplicationSettingsValue("user." + appSettings.CurrentUserId + ".settings", userSettings);
                    }
                }
            }
            else
            {
                // The first run has no stored app settings, so both start fresh and nothing is
                // written until Save.
                appSettings = new AppSettings();
                userSettings = new UserSettings();
            }

            // The service restarts on every Load, including the calls made through the getters and
            // CacheLoad.
            Facebook.Services.FacebookData.Current.StartService(userSettings, appSettings, null);          
        }

        public static void LoadUserSettings(string sessionKey, string sessionSecret, string accessToken)
        {
            // Reading the AppSettings property here may itself run Load. The user settings are
            // then read again from storage, which discards any unsaved in-memory changes.
            if ((AppAndUserSettings.AppSettings != null) && (!string.IsNullOrEmpty(AppAndUserSettings.AppSettings.CurrentUserId)))
            {
                if (!IsoStorageFileExtensions.TryGetApplicationSettingsValue("user." + appSettings.CurrentUserId + ".settings", out userSettings))
                {
                    userSettings = new UserSettings();
                }
                // Setting version 4 keeps a later Load from running the token migration over the
                // new token. These credentials are kept only in memory until Save.
                userSettings.UserSettingsVersion = 4;
                userSettings.SessionKey = sessionKey;
                userSettings.SessionSecret = sessionSecret;
                userSettings.DecryptedAccessToken = accessToken;
            }
            else
            {
                // With no current user, the passed credentials are ignored and both settings are
                // reset.
                appSettings = new AppSettings();
                userSettings = new UserSettings();
            }

            Facebook.Services.FacebookData.Current.StartService(userSettings, appSettings, null);
        }

        /// <summary>
        /// A load must have happened first, because appSettings is read directly here.
        /// </summary>
        public static void Save()
        {
            // Persist the app and user settings
            IsoStorageFileExtensions.SetApplicationSettingsValue("app.settings", appSettings);

            if (!String.IsNullOrEmpty(appSettings.CurrentUserId))
            {
                // The user file key is built from the id, so id "123" gives "user.123.settings".
                // With an empty id, the user settings are not written.
                IsoStorageFileExtensions.SetApplicationSettingsValue("user." + appSettings.CurrentUserId + ".settings", userSettings);
            }
        }

        public static void CacheLoad()
        {
            AppAndUserSettings.Load();
        }

        public static void ClearUserSettings()
        {
            // This resets only the in-memory copy. The stored file stays until Save overwrites it.
            userSettings = new UserSettings();
        }
    }
}
