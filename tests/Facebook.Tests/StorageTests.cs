/*
 * Round-trips values through the cache and settings helpers of IsoStorageFileExtensions.
 * WriteCache takes a key, a value, a lifetime and a user id; the four-argument TryReadCache misses
 * on expired entries, while the overload with an expired flag still returns them. A read with a
 * different user id misses. The settings test saves app and user settings, loads the user settings
 * under a key built from the loaded current user id, and checks that the raw stored value does not
 * hold the access token as plain text.
 */
using System;
using System.Collections.Generic;
using Facebook.Data;
using Facebook.Extensions;
using Facebook.Models;
using Xunit;

namespace Facebook.Tests
{
    public class StorageTests
    {
        [Fact]
        public void CacheKeysUserAndPostsUntilTheyExpire()
        {
            var user = new User { UserId = "100", Name = "Ann Lee" };
            var posts = new List<Post> { FeedRows.FilledPost() };

            // Arguments are the key, the value, its lifetime and the id of the user the entry
            // belongs to.
            IsoStorageFileExtensions.WriteCache("Profile_100", user, TimeSpan.FromMinutes(5), "100");
            IsoStorageFileExtensions.WriteCache("Feed_100", posts, TimeSpan.FromMinutes(5), "100");
            // A lifetime of -1 ms makes the entry already expired at the moment it is written.
            IsoStorageFileExtensions.WriteCache("Feed_old", posts, TimeSpan.FromMilliseconds(-1), "100");

            User cachedUser;
            DateTime expires;
            Assert.True(IsoStorageFileExtensions.TryReadCache("Profile_100", "100", out cachedUser, out expires));
            Assert.Equal("Ann Lee", cachedUser.Name);
            // The returned expiry is compared with DateTime.UtcNow, so it is a UTC time.
            Assert.True(expires > DateTime.UtcNow);

            List<Post> cachedPosts;
            bool expired;
            // This overload also reports whether the entry has expired.
            Assert.True(IsoStorageFileExtensions.TryReadCache("Feed_100", "100", out cachedPosts, out expires, out expired));
            Assert.False(expired);
            Post cachedPost = Assert.Single(cachedPosts);
            Assert.Equal(posts[0].DisplayMessage, cachedPost.DisplayMessage);
            Assert.Equal("Ann Lee", cachedPost.Author.Name);

            // An expired list still comes back, marked expired, so the page can show it while it reloads.
            Assert.True(IsoStorageFileExtensions.TryReadCache("Feed_old", "100", out cachedPosts, out expires, out expired));
            Assert.True(expired);
            Assert.Single(cachedPosts);
            IsoStorageFileExtensions.WriteCache("Profile_old", user, TimeSpan.FromMilliseconds(-1), "100");
            // Without the expired flag, an entry past its lifetime reads as a miss rather than a
            // stale hit.
            Assert.False(IsoStorageFileExtensions.TryReadCache("Profile_old", "100", out cachedUser, out expires));
            // The key exists, but it was written for user "100", so reading it as user "200"
            // misses.
            Assert.False(IsoStorageFileExtensions.TryReadCache("Feed_100", "200", out cachedPosts, out expires));
        }

        [Fact]
        public void SettingsSurviveSaveAndLoadWithTheTokenProtected()
        {
            var userSettings = new UserSettings { UserSettingsVersion = 4, DecryptedAccessToken = "token-123" };
            var appSettings = new AppSettings { CurrentUserId = "100" };

            IsoStorageFileExtensions.SetApplicationSettingsValue("app.settings", appSettings);
            IsoStorageFileExtensions.SetApplicationSettingsValue("user.100.settings", userSettings);

            AppSettings loadedApp;
            UserSettings loadedUser;
            Assert.True(IsoStorageFileExtensions.TryGetApplicationSettingsValue("app.settings", out loadedApp));
            // The key is built from the loaded CurrentUserId, giving "user.100.settings", so this
            // also checks that the app settings came back intact.
            Assert.True(IsoStorageFileExtensions.TryGetApplicationSettingsValue("user." + loadedApp.CurrentUserId + ".settings", out loadedUser));
            Assert.Equal("token-123", loadedUser.DecryptedAccessToken);
            // The raw LocalSettings value for the key, in text form, must not contain the token,
            // though it loads back decrypted.
            Assert.DoesNotContain("token-123", Windows.Storage.ApplicationData.Current.LocalSettings.Values["user.100.settings"].ToString());
            // Nothing was saved for user 200, so the lookup fails.
            Assert.False(IsoStorageFileExtensions.TryGetApplicationSettingsValue("user.200.settings", out loadedUser));
        }
    }
}
