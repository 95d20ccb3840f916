using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Models;

namespace Facebook.ViewModels
{
    /// <summary>
    /// Handle migration setting.
    /// Supplies extra API query parameters for a feed.
    /// </summary>
    public class MigrationSettings
    {
        #region Instance Variables

        private static readonly List<MigrationSetting> AllMigrationSettings;

        #endregion

        #region Static Migration Settings

        static MigrationSettings()
        {
            AllMigrationSettings = new List<MigrationSetting>();

            AllMigrationSettings.Add(new MigrationSetting
            {
                Type = typeof(FeedType),
                Param = FeedType.RecentActivity,
                IsEnabled = true,
                Key = "recent_activity",
                Value = "true"
            });
        }

        #endregion

        #region Get Migration for Feed

        /// <summary>
        /// Check migrations for each migration setting.
        /// Returns the key and value of every setting whose feed type matches.
        /// </summary>
        public List<KeyValuePair<string, string>> GetMigrationsForFeed(FeedType feedType)
        {
            var settingsToApply = new List<KeyValuePair<string, string>>();

            var migrationSetting = AllMigrationSettings.Where(ms => ms.Type == typeof (FeedType) && ((FeedType) ms.Param) == feedType);
            if (migrationSetting != null)
            {
                migrationSetting.ToList().ForEach(s =>
                {
                    var setting = new KeyValuePair<string, string>(s.Key, s.Value);
                    settingsToApply.Add(setting);
                });
            }

            return settingsToApply;
        }

        #endregion
    }

    /// <summary>
    /// Represent a migration setting of a feed.
    /// It contains query parameters.
    /// </summary>
    public class MigrationSetting
    {
        /// <summary>
        /// Flag which indicate if the setting is enabled or not.
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Key of the parameter. 
        /// It's used for API URL query string.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Value used to select the setting, such as a feed type.
        /// </summary>
        public object Param { get; set; }
        /// <summary>
        /// Type of the parameter.
        /// Type check may be used to select a parameter.
        /// </summary>
        public Type Type { get; set; }
        /// <summary>
        /// Value of the parameter. 
        /// It's used for API URL query string with key.
        /// </summary>
        public string Value { get; set; }
    }
}
