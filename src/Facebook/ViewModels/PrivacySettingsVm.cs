/*
 * Builds the audience choices for a post and preselects the account's default privacy. Load
 * rebuilds the fixed entries and any friend lists, then either takes the default from the cached
 * list or asks FacebookData for it with up to three attempts. Once a default is known,
 * SetInitialSelectedPrivacy matches it to an entry or adds one for it. BuildGroupedList then
 * caches the flat list under a per-user key and regroups it by category for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Helpers;
using Facebook.Localization;
using Facebook.Models;
using Facebook.Services;
using Facebook.Utils;

namespace Facebook.ViewModels
{
    public class PrivacySettingsVm : LoadableViewModel
    {
        /// <summary>
        /// Default privacy reported for the account; null until read from the cache or the query,
        /// and reset to null before each query.
        /// </summary>
        private PrivacySetting defaultPrivacy;
        private GroupedPrivacySettings groupedPrivacySettings;
        private List<PrivacySetting> privacySettings;
        private PrivacySetting selectedPrivacy;

        public GroupedPrivacySettings GroupedPrivacySettings
        {
            get { return groupedPrivacySettings; }
            set
            {
                groupedPrivacySettings = value;
                RaisePropertyChanged(() => GroupedPrivacySettings);
            }
        }

        /// <summary>
        /// Compares the current selection with the default entry by Equals; only meaningful after a
        /// selection has been made.
        /// </summary>
        public bool IsDefaultPrivacy
        {
            get { return selectedPrivacy.Equals(defaultPrivacy); }
        }

        public PrivacySetting SelectedPrivacy
        {
            get { return selectedPrivacy; }
            set
            {
                selectedPrivacy = value;
                RaisePropertyChanged(() => SelectedPrivacy);
            }
        }

        public string UserId { get; set; }

        /// <summary>
        /// Shows whatever the cache holds at once, then queries only when the cache misses, is
        /// stale, a refresh is asked for, or no cached entry carries IsDefault.
        /// </summary>
        public override void Load(bool isRefresh)
        {
            // A query already in flight will finish the load, so a second call does nothing.
            if (IsLoading)
                return;

            bool isStale;
            List<PrivacySetting> items;
            // For UserId "42" the key is "PrivacySettings_42", the same key BuildGroupedList
            // writes to.
            string cacheUrl = string.Format("PrivacySettings_{0}", UserId);
            if (Cache.Current.TryGet(cacheUrl, out items, out isStale))
            {
                defaultPrivacy = items.FirstOrDefault(p => p.IsDefault);
            }

            // The list is always rebuilt from the fixed entries and current friend lists; the
            // cached items only supply the default entry.
            BuildPrivacySettingsList();
            BuildGroupedList();

            if (items == null || isStale || isRefresh || defaultPrivacy == null)
            {
                IsLoading = true;
                // Clearing the default is what lets GetPrivacySettings issue its query.
                defaultPrivacy = null;
                GetPrivacySettings(3);
            }
            else
            {
                SetInitialSelectedPrivacy();
                BuildGroupedList();
            }
        }

        public override void UnwireEventHandlers()
        {
        }

        /// <summary>
        /// Retries failed queries by calling itself after a short pause. With attempts 3 and two
        /// errors, the third call runs with attempts 1 and finishes whatever the outcome, setting
        /// DataLoadFailed.
        /// </summary>
        private void GetPrivacySettings(int attempts)
        {
            if (defaultPrivacy == null)
                FacebookData.Current.Query<List<PrivacySetting>>(FqlQueries.GetDefaultPrivacySettings(),
                    (results, error) =>
                    {
                        // Success, or an error on the last attempt, ends the retries and finishes
                        // the load.
                        if (error == null || attempts <= 1)
                        {
                            // Only the first result is used as the default; with no results the
                            // default stays null and nothing is preselected.
                            if (results != null && results.Count > 0)
                                defaultPrivacy = results[0];

                            SetInitialSelectedPrivacy();
                            BuildGroupedList();
                            IsLoading = false;
                            // True only when the final attempt also failed.
                            DataLoadFailed = error != null && attempts <= 1;
                            RaisePropertyChanged(() => DataLoadFailed);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                            GetPrivacySettings(attempts - 1);
                        }
                    });
        }

        /// <summary>
        /// Writes the flat list to the cache before grouping, so the next Load can find the entry
        /// flagged IsDefault.
        /// </summary>
        private void BuildGroupedList()
        {
            if (privacySettings == null)
                BuildPrivacySettingsList();

            var cacheUrl = string.Format("PrivacySettings_{0}", UserId);
            Cache.Current.Set(cacheUrl, privacySettings);

            GroupedPrivacySettings = new GroupedPrivacySettings(privacySettings);
        }

        /// <summary>
        /// Creates three fixed entries, then one entry per named friend list, whose Allow holds
        /// that list's id.
        /// </summary>
        private void BuildPrivacySettingsList()
        {
            string category = StringLibrary.PostStatusAudience;
            string friendsList = StringLibrary.PostStatusPrivacyFriendsList;

            privacySettings = new List<PrivacySetting>();

            var everyone = new PrivacySetting
            {
                Category = category,
                Description = StringLibrary.PanoFilterEveryone,
                Value = "EVERYONE",
                Icon = "/Assets/Icons/Privacy/PrivacyEveryone.png"
            };

            var friends = new PrivacySetting
            {
                Category = category,
                Description = StringLibrary.PostStatusPrivacyFriends,
                Value = "ALL_FRIENDS",
                Icon = "/Assets/Icons/Privacy/PrivacyFriends.png"
            };

            // Only me is expressed as a CUSTOM value limited to SELF.
            var onlyMe = new PrivacySetting
            {
                Category = category,
                Description = StringLibrary.PostStatusPrivacyOnlyMe,
                Value = "CUSTOM",
                Friends = "SELF",
                Icon = "/Assets/Icons/Privacy/PrivacyOnlyMe.png"
            };

            privacySettings.Add(everyone);
            privacySettings.Add(friends);
            privacySettings.Add(onlyMe);

            // Friend lists with no name, or null lists, are skipped.
            if ((UserVm != null) && (UserVm.FriendLists != null))
            {
                IEnumerable<PrivacySetting> items =
                    UserVm.FriendLists.Where(l => l != null && !String.IsNullOrEmpty(l.Name))
                        .Select(l => new PrivacySetting
                        {
                            Category = friendsList,
                            Description = l.Name.ToLower(),
                            Value = "CUSTOM",
                            Friends = "SOME_FRIENDS",
                            Allow = l.FriendListId,
                            Icon = "/Assets/Icons/Privacy/PrivacyFriendsList.png"
                        });
                privacySettings.AddRange(items);
            }
        }

        /// <summary>
        /// Runs only when a default is known and nothing is selected yet, so an earlier choice is
        /// kept.
        /// </summary>
        private void SetInitialSelectedPrivacy()
        {
            if (defaultPrivacy != null && SelectedPrivacy == null)
                if (privacySettings != null)
                {
                    // A non-CUSTOM default such as "ALL_FRIENDS" matches by Value; CUSTOM defaults
                    // can match only by a case-insensitive Description, as with a friend list
                    // name.
                    PrivacySetting setting = privacySettings
                        .FirstOrDefault(privacy => (privacy.Value != "CUSTOM" && privacy.Value == defaultPrivacy.Value)
                                                   || String.Compare(privacy.Description, defaultPrivacy.Description,
                                                       StringComparison.OrdinalIgnoreCase) == 0);

                    // No entry matches, so a new entry is built from the default's fields and
                    // marked by the PrivacySettings.png icon.
                    if (setting == null)
                    {
                        var initialPrivacy = new PrivacySetting
                        {
                            Category = StringLibrary.PostStatusAudience,
                            Description = defaultPrivacy.Description.ToLower(),
                            Value = defaultPrivacy.Value,
                            Icon = "/Assets/Icons/Privacy/PrivacySettings.png",
                            Allow = defaultPrivacy.Allow,
                            Deny = defaultPrivacy.Deny,
                            Friends = defaultPrivacy.Friends,
                            Networks = defaultPrivacy.Networks,
                            Name = defaultPrivacy.Name
                        };

                        // If existing privacy custom lists (restrictive lists) exists, remove them before adding the new one.
                        var oldValue =
                            privacySettings.Where(x => x.Icon.Equals("/Assets/Icons/Privacy/PrivacySettings.png"))
                                .ToList();
                        // The icon is the marker for entries added here, so at most one such entry
                        // stays in the list.
                        if (oldValue.Any())
                        {
                            foreach (PrivacySetting privacy in oldValue)
                            {
                                privacySettings.Remove(privacy);
                            }
                        }

                        privacySettings.Add(initialPrivacy);
                        SelectedPrivacy = initialPrivacy;
                    }
                    else
                    {
                        SelectedPrivacy = setting;
                    }
                    // Flags the chosen entry so that a later cached copy of the list shows which
                    // entry is the default.
                    SelectedPrivacy.IsDefault = true;
                }
        }
    }

    /// <summary>
    /// Groups appear in the order each category first occurs in the list; the items in each group
    /// are sorted by Description. A null list gives no groups.
    /// </summary>
    public class GroupedPrivacySettings : List<PrivacySettingsGroup>
    {
        public GroupedPrivacySettings(List<PrivacySetting> items)
        {
            if (items == null)
                return;

            // Sorting happens before items are placed, so every group gets its items already in
            // order.
            IOrderedEnumerable<PrivacySetting> sortedItems = items.OrderBy(g => g.Description);

            // The lookup sends each item to its group without searching the outer list.
            var temp = new Dictionary<string, PrivacySettingsGroup>();
            IEnumerable<string> categories = items.Select(i => i.Category).Distinct();
            foreach (string category in categories)
            {
                var group = new PrivacySettingsGroup(category);
                Add(group);
                temp[category] = group;
            }

            foreach (PrivacySetting item in sortedItems)
                temp[item.Category].Add(item);
        }
    }

    /// <summary>
    /// One category's entries; Key holds the category name passed to the constructor.
    /// </summary>
    public class PrivacySettingsGroup : List<PrivacySetting>
    {
        public PrivacySettingsGroup(string category)
        {
            Key = category;
        }

        public bool HasItems
        {
            get { return Count > 0; }
        }

        public string Key { get; set; }

        public string KeyDescription { get; set; }

        public string KeySubText { get; set; }
    }
}
