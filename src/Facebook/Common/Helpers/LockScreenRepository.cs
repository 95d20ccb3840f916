/*
 * Loads and saves the per-user LockScreen settings in isolated storage, under
 * "LockScreenSettings_{userId}", with the user id read from the "app.settings" application
 * setting. Without that setting, or with an empty user id, Load returns null and Save writes
 * nothing. Write errors in Save are caught and ignored.
 */
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Models;
using System;

namespace Facebook.Common.Helpers
{
    public class LockScreenRepository
    {
        public LockScreen Load()
        {
            string fileName;
            AppSettings appSetting;
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("app.settings", out appSetting) && !String.IsNullOrEmpty(appSetting.CurrentUserId))
            {
                fileName = String.Format("LockScreenSettings_{0}", appSetting.CurrentUserId);
            }
            else
            {
                return null;
            }

            LockScreen lockScreen = null;
            // The result is whatever TryReadFromIsoStorage put in the out parameter; its success
            // flag is not checked.
            IsoStorageFileExtensions.TryReadFromIsoStorage(fileName, out lockScreen);
            return lockScreen;
        }

        public void Save(LockScreen lockScreen)
        {
            string fileName;
            AppSettings appSetting;
            if (IsoStorageFileExtensions.TryGetApplicationSettingsValue("app.settings", out appSetting) && !String.IsNullOrEmpty(appSetting.CurrentUserId))
            {
                fileName = String.Format("LockScreenSettings_{0}", appSetting.CurrentUserId);
            }
            else
            {
                return;
            }

            try
            {
                IsoStorageFileExtensions.WriteToIsoStorage(fileName, lockScreen);
            }
            catch (Exception exception)
            {
            }
        }
    }
}
