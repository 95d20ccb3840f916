/*
 * Keeps one shared, lock-guarded dictionary of keyed objects, each stamped with an absolute UTC
 * expiry, next to a separate StateSaver dictionary that never expires. Everything goes through the
 * lazily created instance from Current. Set stores or overwrites an entry, by default for
 * CacheTimeout minutes from now, and the two TryGet forms read entries back. The two-argument
 * TryGet drops an expired entry and reports a miss, while the three-argument form returns the
 * stale object with expired set and leaves it in place. Invalidate and ClearCache remove entries,
 * and OnLogout empties both the cache and StateSaver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Facebook.Data;

namespace Facebook.Services
{
    public class Cache
    {
        public class LogoutPostProcessingEventArgs : EventArgs
        {
            public string UserId { get; set; }
            public UserSettings Settings { get; set; }
        }

        /// <summary>
        /// The stored record: the cached object with its absolute UTC expiry; Key repeats the
        /// dictionary key it is stored under.
        /// </summary>
        private class CacheEntry
        {
            public string Key { get; set; }
            public object Entry { get; set; }
            public DateTime ExpirationDate { get; set; }
        }

        /// <summary>
        /// Private, so Current is the only way to obtain an instance; StateSaver starts empty.
        /// </summary>
        private Cache()
        {
            this.StateSaver = new Dictionary<string, object>();
        }

        /// <summary>
        /// Default lifetime in minutes, read by the two-argument Set at call time; changing it
        /// affects only later Set calls, because stored entries keep the date they were given.
        /// </summary>
        private static double cacheTimeout = 10.0;
        public static double CacheTimeout
        {
            get
            {
                return Cache.cacheTimeout;
            }
            set
            {
                Cache.cacheTimeout = value;
            }
        }

        private static readonly Lazy<Cache> cacheInstance = new Lazy<Cache>(() => new Cache());
        public static Cache Current
        {
            get
            {
                return Cache.cacheInstance.Value;
            }
        }

        public IDictionary<string, object> StateSaver { get; set; }

        /// <summary>
        /// Every read and write happens inside lock(padlock), including the reads, because TryGet
        /// can also remove an expired entry.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> memoryCache = new Dictionary<string, CacheEntry>();
        private readonly object padlock = new object();

        /// <summary>
        /// Places an object in the cache.
        /// </summary>
        /// <param name="key">The key to use for retrieving the object from the cache.</param>
        /// <param name="value">The object to cache.</param>
        public void Set(string key, object value)
        {
            // With the default of 10, an entry set now expires ten minutes later in UTC.
            this.Set(key, value, DateTime.UtcNow + TimeSpan.FromMinutes(CacheTimeout));
        }

        /// <summary>
        /// Places an object in the cache.
        /// </summary>
        /// <param name="key">The key to use for retrieving the object from the cache.</param>
        /// <param name="value">The object to cache.</param>
        /// <param name="expirationDate">The UTC date and time at which the item should be removed from the cache.</param>
        /// <remarks>
        /// If a cached object with the given key already exists, it will be overwritten.
        /// </remarks>
        public void Set(string key, object value, DateTime expirationDate)
        {
            lock (this.padlock)
            {
                // The indexer assignment replaces an existing entry, where Dictionary.Add would
                // throw on a duplicate key.
                this.memoryCache[key] = new CacheEntry
                {
                    Key = key,
                    Entry = value,
                    ExpirationDate = expirationDate
                };
            }
        }

        /// <summary>
        /// Tries to get a cached response for the given url string.
        /// </summary>
        /// <typeparam name="T">The object type to retrieve from the cache.</typeparam>
        /// <param name="key">The key of the item.</param>
        /// <param name="value">The cached object (if the return value is <code>true</code>; otherwise <code>null</code>.</param>
        /// <returns><code>True</code> if the cached value was found and has not expired; otherwise <code>false</code>.</returns>
        public bool TryGet<T>(string key, out T value) where T : class
        {
            lock (this.padlock)
            {
                CacheEntry entry;
                if (this.memoryCache.TryGetValue(key, out entry))
                {
                    // The comparison is inclusive, so an entry whose expiry equals the current
                    // time already counts as expired.
                    if (DateTime.UtcNow >= entry.ExpirationDate)
                    {
                        // If the cached object has expired, remove it from the cache and return null.
                        this.memoryCache.Remove(key);
                        value = null;
                        return false;
                    }

                    // If the cached object has not expired, return it.
                    value = (T)entry.Entry;
                    return true;
                }

                // If no cached value was found, return null.
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Unlike the two-argument form, an expired entry is returned with true and expired set,
        /// and it is not removed; only fresh hits are written to the log.
        /// </summary>
        public bool TryGet<T>(string key, out T value, out bool expired) where T : class
        {
            lock (this.padlock)
            {
                CacheEntry entry;
                if (this.memoryCache.TryGetValue(key, out entry))
                {
                    value = (T)entry.Entry;
                    if (DateTime.UtcNow >= entry.ExpirationDate)
                    {
                        expired = true;
                        return true;
                    }
                    Log.Write("CACHE HIT: " + key);
                    expired = false;
                    return true;
                }
                value = null;
                // A missing key also reports expired as true, so a caller that tests only expired
                // treats absence like staleness; the return value tells the two cases apart.
                expired = true;
                return false;
            }
        }

        /// <summary>
        /// Removes the cached data for the given key.
        /// </summary>
        /// <param name="key">The key of the item.</param>
        public void Invalidate(string key)
        {
            lock (this.padlock)
            {
                this.memoryCache.Remove(key);
            }
        }

        public void ClearCache()
        {
            lock (this.padlock)
            {
                this.memoryCache.Clear();
            }
        }

        private void OnLogin(object sender, EventArgs e)
        {

        }

        private void OnLogout(object sender, EventArgs e)
        {
            Log.Write("Clearing the cache because of logout.");
            this.ClearCache();
            // Unlike ClearCache, this also empties StateSaver.
            this.StateSaver.Clear();
        }
    }
}
