using System;
using System.Collections.Generic;
using Facebook.Extensions;
using Facebook.Services;

namespace Facebook.Common
{
    /// <summary>
    /// Helps to store and retrieve data in memory and isolated storage
    /// </summary>
    public class UnifiedCache
    {
        /// <summary>
        /// Gets singletone instance
        /// </summary>
        public static UnifiedCache Current
        {
            get
            {
                return Instance;
            }
        }

        /// <summary>
        /// A static storage for our singletone
        /// </summary>
        private static readonly UnifiedCache Instance = new UnifiedCache();

        /// <summary>
        /// Prevents a default instance of the <see cref="UnifiedCache"/> class from being created.
        /// </summary>
        private UnifiedCache()
        {
        }

        /// <summary>
        /// Reads the data from the cache and sets the expired flag if the data has been invalidated
        /// </summary>
        /// <typeparam name="T">Type of data in the enumeration</typeparam>
        /// <param name="cacheKey">Cache key</param>
        /// <param name="userId">User ID</param>
        /// <param name="data">Out variable for enumerable list of data</param>
        /// <param name="expired">Is the cache expired?</param>
        /// <returns>True on success</returns>
        public bool TryReadCache<T>(string cacheKey, string userId, out IEnumerable<T> data, out bool expired)
            where T : class, IBinarySerializable, new()
        {
            bool expired1;
            IEnumerable<T> tryReadCache;
            if (Cache.Current.TryGet(cacheKey, out tryReadCache, out expired1))
            {
                data = tryReadCache;
                expired = expired1;
                return true;
            }
            bool expired2;
            List<T> list;
            DateTime dateTime;
            if (IsoStorageFileExtensions.TryReadCache(cacheKey, userId, out list, out dateTime, out expired2))
            {
                data = list;
                expired = expired2;
                return true;
            }
            data = null;
            expired = true;
            return false;
        }

        /// <summary>
        /// Reads the data from the cache and sets the expired flag if the data has been invalidated
        /// </summary>
        /// <typeparam name="T">Type of data in the enumeration</typeparam>
        /// <param name="cacheKey">Cache key</param>
        /// <param name="userId">User ID</param>
        /// <param name="data">Out variable for enumerable list of data</param>
        /// <param name="expired">Is the cache expired?</param>
        /// <returns>True on success</returns>
        public bool TryReadCache<T>(string cacheKey, string userId, out T data, out bool expired)
            where T : class, IBinarySerializable, new()
        {
            bool expired1;
            T tryReadCache;
            if (Cache.Current.TryGet(cacheKey, out tryReadCache, out expired1))
            {
                data = tryReadCache;
                expired = expired1;
                return true;
            }
            bool expired2;
            T local;
            DateTime cacheDate;
            if (IsoStorageFileExtensions.TryReadCache(cacheKey, userId, out local, out cacheDate, out expired2))
            {
                data = local;
                expired = expired2;
                return true;
            }
            data = default(T);
            expired = true;
            return false;
        }

        /// <summary>
        /// Stores the data to both memory and isolated storage
        /// </summary>
        /// <typeparam name="T">Type of data in the enumeration</typeparam>
        /// <param name="cacheKey">Cache key</param>
        /// <param name="data">Data value</param>
        /// <param name="lifeTime">Cache lifetime</param>
        /// <param name="userId">User ID</param>
        public void Set<T>(string cacheKey, T data, TimeSpan lifeTime, string userId) where T : class, IBinarySerializable, new()
        {
            Cache.Current.Set(cacheKey, data);
            IsoStorageFileExtensions.WriteCache(cacheKey, data, lifeTime, userId);
        }


        /// <summary>
        /// Stores the data to both memory and isolated storage
        /// </summary>
        /// <typeparam name="T">Type of data in the enumeration</typeparam>
        /// <param name="cacheKey">Cache key</param>
        /// <param name="data">Data value</param>
        /// <param name="lifeTime">Cache lifetime</param>
        /// <param name="userId">User ID</param>
        public void Set<T>(string cacheKey, IEnumerable<T> data, TimeSpan lifeTime, string userId) where T : class, IBinarySerializable, new()
        {
            Cache.Current.Set(cacheKey, data);
            IsoStorageFileExtensions.WriteCache(cacheKey, data, lifeTime, userId);
        }

        /// <summary>
        /// Invalidates the cache for the specified key
        /// </summary>
        /// <param name="cacheKey">Cache key</param>
        /// <param name="userId">User ID</param>
        public void Invalidate(string cacheKey, string userId)
        {
            Cache.Current.Invalidate(cacheKey);
            IsoStorageFileExtensions.DeleteCache(cacheKey, userId);
        }
    }
}
