/*
 * Provides static helpers over the application's isolated storage and local settings that write,
 * read, cache and delete files. Every store or settings access takes the same lock, so calls from
 * different threads run one at a time. Cache entries go in a per-user folder built from the user
 * id, and each cache file holds an expiry date followed by the serialized payload; the
 * TryReadCache overloads check that date before handing data back. Plain object files, text files,
 * raw streams, JPEG images and JSON-encoded settings each have their own write and read paths.
 * Most methods swallow any exception into the log and signal failure by returning false, null or
 * an empty string, or by doing nothing.
 */
namespace Facebook.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using Windows.Storage;
    using Services;
    using Common;
    using Windows.UI.Popups;

    public static class IsoStorageFileExtensions
    {
        #region Sinhronizacija
        /// <summary>
        /// The one lock shared by every storage and settings method below, so only one of them
        /// touches the store at a time within the process. Monitor locks are reentrant, so a locked
        /// method may call another locked one on the same thread.
        /// </summary>
        private static object padlock = new object();
        #endregion

        #region WriteToIsoStorage
        /// <summary>
        /// Appends the builder's text to the file, creating the file and its parent folder if
        /// needed. No newline is added, so repeated calls run together unless the caller puts line
        /// breaks in the message. A null message throws inside the try and is only logged.
        /// </summary>
        public static void AppendToIsoStorage(string path, System.Text.StringBuilder message)
        {
            try
            {
                string sampleFolder = Path.GetDirectoryName(path);
                lock (padlock)
                {
                    //get the isolated storage file
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Path.GetDirectoryName returns null for a root path, so the null check
                        // skips folder creation in that case instead of throwing.
                        if (sampleFolder != null && !storage.DirectoryExists(sampleFolder))
                        {
                            storage.CreateDirectory(sampleFolder);
                        }
                        // FileMode.Append creates the file when it is missing and otherwise
                        // positions the stream at its end, so existing content is kept.
                        using (IsolatedStorageFileStream fileStream = storage.OpenFile(path, FileMode.Append, FileAccess.Write))
                        {
                            using (StreamWriter writer = new StreamWriter(fileStream))
                            {
                                writer.Write(message.ToString());
                            }
                        }
                    }
                }

                // This is reached only when nothing above threw, so the success message means the
                // write completed. It runs after the lock is released, so logging does not hold up
                // other storage calls.
                Log.Write($"Isolated storage file '{path}' written successfully.");
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the object to Isolated Storage.
        /// </summary>
        /// <param name="obj">The object to write to Isolated Storage.</param>
        public static void WriteToIsoStorage(string path, IBinarySerializable obj)
        {
            // Writes the object as the whole file content with no expiry header, which is the
            // layout TryReadFromIsoStorage expects. A failure is logged and not rethrown, so the
            // caller cannot tell whether the write happened.
            try
            {
                string sampleFolder = Path.GetDirectoryName(path);
                lock (padlock)
                {
                        //get the isolated storage file
                        using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (sampleFolder != null && !storage.DirectoryExists(sampleFolder))
                            {
                                storage.CreateDirectory(sampleFolder);
                            }
                            // FileMode.Create truncates an existing file, so the new bytes replace
                            // the old content rather than following it.
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(path, FileMode.Create, FileAccess.Write))
                            {
                                using (BinaryWriter writer = new BinaryWriter(fileStream))
                                {
                                    writer.Write(obj);
                                }
                            }
                        }
                }

                Log.Write($"Isolated storage file '{path}' written successfully.");
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Stores one object as a cache entry for the given user. The file starts with an absolute
        /// UTC expiry date followed by the object, which is the layout the single-object
        /// TryReadCache overloads read back.
        /// </summary>
        public static void WriteCache(this string cacheKey, IBinarySerializable obj, TimeSpan lifeTime, string userId)
        {
            try
            {
                // Each user gets a separate folder. For example, user id "42" and key "feed" give
                // the path DataCache.42\feed, so entries for different users never collide even
                // with equal keys.
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                string sampleFolder = Path.GetDirectoryName(fileName);
                lock (padlock)
                {
                        //get the isolated storage file
                        using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (sampleFolder != null && !storage.DirectoryExists(sampleFolder))
                            {
                                storage.CreateDirectory(sampleFolder);
                            }
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Create, FileAccess.Write))
                            {
                                using (BinaryWriter writer = new BinaryWriter(fileStream))
                                {
                                    // TimeSpan.MaxValue means the entry never expires. It is
                                    // mapped to DateTime.MaxValue because adding it to the current
                                    // time would overflow and throw. Any lifetime that pushes past
                                    // DateTime.MaxValue throws the same way and only reaches the
                                    // log.
                                    if (lifeTime == TimeSpan.MaxValue)
                                    {
                                        writer.Write(DateTime.MaxValue);
                                    }
                                    else
                                    {
                                        // The expiry is stored as an absolute UTC time. For
                                        // example, a 10-minute lifetime written at 12:00 UTC
                                        // stores 12:10, and the readers compare that value against
                                        // DateTime.UtcNow.
                                        writer.Write(DateTime.UtcNow + lifeTime);
                                    }
                                    // The payload must come after the date because readers take
                                    // the date first and then deserialize the rest.
                                    writer.Write(obj);
                                }
                            }
                        }
                }

                Log.Write($"Isolated storage file '{fileName}' written successfully.");
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Does the same as the single-object overload, but stores a sequence. The date header is
        /// followed by the list written through WriteEnumerable, which the List-returning
        /// TryReadCache overloads read back with ReadList.
        /// </summary>
        public static void WriteCache<T>(this string cacheKey, IEnumerable<T> list, TimeSpan lifeTime, string userId) where T : IBinarySerializable, new()
        {
            try
            {
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                string sampleFolder = Path.GetDirectoryName(fileName);
                lock (padlock)
                {
                        //get the isolated storage file
                        using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (sampleFolder != null && !storage.DirectoryExists(sampleFolder))                                                        
                                            
                            {
                                storage.CreateDirectory(sampleFolder);
                            }
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Create, FileAccess.Write))
                            {
                                using (BinaryWriter writer = new BinaryWriter(fileStream))
                                {
                                    if (lifeTime == TimeSpan.MaxValue)
                                    {
                                        writer.Write(DateTime.MaxValue);
                                    }
                                    else
                                    {
                                        writer.Write(DateTime.UtcNow + lifeTime);
                                    }
                                    // The sequence is enumerated here while the lock is held, so a
                                    // lazily built enumerable runs its code under the storage
                                    // lock.
                                    writer.WriteEnumerable(list);
                                }
                            }
                        }
                }

                Log.Write($"Isolated storage file '{fileName}' written successfully.");
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }
        #endregion

        #region ReadFromIsoStorage
        /// <summary>
        /// Returns a deserialized object from Isolated Storage.
        /// </summary>
        /// <typeparam name="T">The type the object should be cast to.</typeparam>
        /// <returns>A deserialized .NET object.</returns>
        public static bool TryReadFromIsoStorage<T>(string path, out T results) where T : IBinarySerializable, new()
        {
            // Deserializes the whole file from its start, matching WriteToIsoStorage. A file
            // written by WriteCache begins with an expiry date and does not fit this layout. A
            // missing file, or any read or deserialize error, falls through to default(T) and
            // false.
            try
            {
                lock (padlock)
                {
                    {
                        using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (storage.FileExists(path))
                            {
                                using (IsolatedStorageFileStream fileStream = storage.OpenFile(path, FileMode.Open, FileAccess.Read))
                                {
                                    using (BinaryReader reader = new BinaryReader(fileStream))
                                    {
                                        // The return inside the using blocks still disposes the
                                        // reader, the stream and the store before the method
                                        // exits, and only then is the lock released.
                                        results = reader.ReadGeneric<T>();
                                        Log.Write($"Isolated storage file '{path}' read successfully.");
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            results = default(T);
            return false;
        }

        /// <summary>
        /// Determines whether a file exists at the specified relative path.
        /// </summary>
        public static bool FileExists(this string path)
        {
            // Opens the store under the shared lock only to check that the path exists. An error
            // is logged and reported as false, the same as a missing file.
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        return storage.FileExists(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns a deserialized object from Isolated Storage.
        /// </summary>
        /// <typeparam name="T">The type the object should be cast to.</typeparam>
        /// <returns>A deserialized object of type T.</returns>
        public static bool TryReadCache<T>(this string cacheKey, string userId, out T results, out DateTime expirationDate) where T : IBinarySerializable, new()
        {
            try
            {
                // Uses the same per-user path rule as WriteCache, so the key and user id must
                // match the ones used for the write.
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(fileName))
                        {
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                            {
                                using (BinaryReader reader = new BinaryReader(fileStream))
                                {
                                    // Reads the expiry header first so that stale data is never
                                    // deserialized. For example, an entry stored with expiry 12:10
                                    // UTC is returned at 12:05 but not at 12:11.
                                    expirationDate = reader.ReadDateTime();
                                    // For an expired entry the method falls through to the
                                    // defaults at the end, so expirationDate comes back as
                                    // default(DateTime) rather than the stored date.
                                    if (expirationDate > DateTime.UtcNow)
                                    {
                                        results = reader.ReadGeneric<T>();
                                        Log.Write($"Isolated storage file '{fileName}' read successfully.");
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            expirationDate = default(DateTime);
            results = default(T);
            return false;
        }

        /// <summary>
        /// Behaves like the previous overload but adds an expired flag. The flag is false only on
        /// success and true whenever the method returns false, so a missing file, an out-of-date
        /// entry and a read error all look the same to the caller.
        /// </summary>
        public static bool TryReadCache<T>(this string cacheKey, string userId, out T results, out DateTime expirationDate, out bool expired) where T : IBinarySerializable, new()
        {
            try
            {
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(fileName))
                        {
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                            {
                                using (BinaryReader reader = new BinaryReader(fileStream))
                                {
                                    expirationDate = reader.ReadDateTime();
                                    if (expirationDate > DateTime.UtcNow)
                                    {
                                        results = reader.ReadGeneric<T>();
                                        Log.Write($"Isolated storage file '{fileName}' read successfully.");
                                        expired = false;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            expirationDate = default(DateTime);
            results = default(T);
            expired = true;
            return false;
        }

        /// <summary>
        /// Returns the cached list only while the entry is still valid. A missing, expired or
        /// unreadable entry gives a null list and false, not an empty list.
        /// </summary>
        public static bool TryReadCache<T>(this string cacheKey, string userId, out List<T> results, out DateTime expirationDate) where T : IBinarySerializable, new()
        {
            try
            {
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(fileName))
                        {
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                            {
                                using (BinaryReader reader = new BinaryReader(fileStream))
                                {
                                    expirationDate = reader.ReadDateTime();
                                    if (expirationDate > DateTime.UtcNow)
                                    {
                                        // ReadList reads back what the list overload of WriteCache
                                        // wrote after the date header.
                                        results = reader.ReadList<T>();
                                        Log.Write($"Isolated storage file '{fileName}' read successfully.");
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            expirationDate = default(DateTime);
            results = null;
            return false;
        }

        /// <summary>
        /// Unlike the other overloads, this one returns the stored list even after it has expired
        /// and marks that with the expired flag. Callers can then show stale data while they
        /// refresh it. It returns true whenever the file exists and reads without error.
        /// </summary>
        public static bool TryReadCache<T>(this string cacheKey, string userId, out List<T> results, out DateTime expirationDate, out bool expired) where T : IBinarySerializable, new()
        {
            try
            {
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                // The outputs start as an empty list, DateTime.MinValue and not expired. The read
                // below replaces them, and the catch path replaces them again with null, default
                // and expired.
                results = new List<T>();
                expirationDate = DateTime.MinValue;
                expired = false;
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(fileName))
                        {
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                            {
                                using (BinaryReader reader = new BinaryReader(fileStream))
                                {
                                    expirationDate = reader.ReadDateTime();
                                    expired = false;
                                    // The check is strictly less than, so an entry whose expiry
                                    // equals the current time counts as still valid here. The
                                    // other overloads need the expiry to be strictly later than
                                    // now.
                                    if (expirationDate < DateTime.UtcNow)
                                    {
                                        expired = true;
                                    }
                                    results = reader.ReadList<T>();
                                    Log.Write($"Isolated storage file '{fileName}' read successfully.");
                                }
                            }
                            // True here means "file found and read", not "fresh". The expired flag
                            // carries the freshness.
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            // This is reached only when the file is missing or something threw. In both cases the
            // caller gets null, default(DateTime) and expired set to true.
            expirationDate = default(DateTime);
            expired = true;
            results = null;
            return false;
        }
        #endregion ReadFromIsoStorage
        /// <summary>
        /// Removes the cache entry for this key and user if it exists. A missing entry is a silent
        /// no-op, and errors are only logged.
        /// </summary>
        public static void DeleteCache(this string cacheKey, string userId)
        {
            try
            {
                string fileName = Path.Combine("DataCache." + userId, cacheKey);
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(fileName))
                        {
                            storage.DeleteFile(fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        #region Isolated Storage Management Methods
        /// <summary>
        /// Creates the directory if needed and copies the stream into directory/filename.
        /// CreateFile replaces an existing file. The copy starts from the source stream's current
        /// position, and the source stream is not disposed here.
        /// </summary>
        public static void SaveStream(string directory, string filename, Stream data)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!storage.DirectoryExists(directory))
                        {
                            storage.CreateDirectory(directory);
                        }
                        using (IsolatedStorageFileStream fileStream = storage.CreateFile(Path.Combine(directory, filename)))
                        {
                            CopyStream(data, fileStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }
#pragma warning disable 1998
        /// <summary>
        /// Returns the file's bytes as a MemoryStream owned by the caller, who should dispose it.
        /// Null means the file is missing or the read failed.
        /// </summary>
        public static Stream ReadStream(this string fullPath)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(fullPath))
                        {
                            // FileShare.Read lets other readers open the file while this copy
                            // runs.
                            using (IsolatedStorageFileStream fileStream = storage.OpenFile(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                MemoryStream newData = new MemoryStream();
                                CopyStream(fileStream, newData); // Load stream in memory so we can close the file stream.
                                newData.Seek(0, SeekOrigin.Begin); // Reset after last read.
                                return newData;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            return null;
        }
        #pragma warning restore 1998
        /// <summary>
        /// Convenience overload that joins the directory and file name with Path.Combine and
        /// delegates to the path-based ReadStream, taking the lock there.
        /// </summary>
        public static Stream ReadStream(string directory, string filename)
        {
            string fullPath = Path.Combine(directory, filename);
            return ReadStream(fullPath);
        }

        /// <summary>
        /// Deletes every file directly in the directory whose bare name satisfies the predicate.
        /// Subdirectories are not touched, and a missing directory does nothing and logs nothing.
        /// </summary>
        public static void PurgeDirectory(string directory, Func<string, bool> nameCondition)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        int totalFiles = 0;
                        if (storage.DirectoryExists(directory))
                        {
                            // The pattern lists the files in the folder. GetFileNames returns bare
                            // names without the folder, so each delete has to recombine them with
                            // the directory.
                            var files = storage.GetFileNames($"{directory}\\*");
                            foreach (string file in files)
                            {
                                totalFiles++;
                                // The predicate gets only the file name, for example "img1.jpg"
                                // rather than "Cache\img1.jpg".
                                if (nameCondition(file))
                                {
                                    storage.DeleteFile(Path.Combine(directory, file));
                                }
                            }
                            // totalFiles is incremented for every file examined, so the logged
                            // number includes files the predicate kept.
                            Log.Write("Purged {0} files from directory: {1}", totalFiles, directory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes all files directly inside the directory and leaves the directory and any
        /// subdirectories in place.
        /// </summary>
        public static void PurgeDirectory(string directory)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        int totalFiles = 0;
                        if (storage.DirectoryExists(directory))
                        {
                            var files = storage.GetFileNames($"{directory}\\*");
                            foreach (string file in files)
                            {
                                totalFiles++;
                                storage.DeleteFile(Path.Combine(directory, file));
                            }
                            Log.Write("Purged {0} files from directory: {1}", totalFiles, directory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes every file in the directory except those whose bare names are in the list.
        /// </summary>
        public static void PurgeDirectory(string directory, List<string> fileNamesToIgnore)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        int totalFiles = 0;
                        if (storage.DirectoryExists(directory))
                        {
                            var files = storage.GetFileNames($"{directory}\\*");
                            foreach (string file in files)
                            {
                                // List.Contains compares whole names exactly and case-sensitively.
                                // Entries must be bare names such as "keep.txt", not paths.
                                if (!fileNamesToIgnore.Contains(file))
                                {
                                    totalFiles++;
                                    storage.DeleteFile(Path.Combine(directory, file));
                                }
                            }
                        }
                        // Unlike the other overloads, this log line runs even when the directory
                        // does not exist, and then it reports 0. Here the count includes only the
                        // files actually deleted.
                        Log.Write("Purged {0} files from directory: {1}", totalFiles, directory);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes lock-screen images older than the configured lifetime and returns the relative
        /// paths it removed. Because deletions happen one by one, an exception partway through
        /// still returns the paths deleted before it.
        /// </summary>
        public static List<string> PurgeLockScreenIamges()
        {
            List<string> deletedFiles = new List<string>();
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.DirectoryExists("LockScreenImages"))
                        {
                            var files = storage.GetFileNames("LockScreenImages/*");
                            foreach (string file in files)
                            {
                                // The file name is expected to be a tick count followed by ".jpg".
                                // Replace removes every ".jpg" occurrence, not just the extension.
                                string fileName = file.Replace(".jpg", string.Empty);
                                long fileTics;
                                // Names that do not parse as a long are skipped and kept. For
                                // example, "5000.jpg" parses to 5000 ticks, while "photo.jpg" is
                                // left alone.
                                if (long.TryParse(fileName, out fileTics))
                                {
                                    DateTime creationDate = new DateTime(fileTics);
                                    // The age is the local current time minus the parsed time. For
                                    // example, 5000 ticks is a moment in year 1, so that file is
                                    // always older than the lifetime and is deleted.
                                    if (DateTime.Now.Subtract(creationDate) > Constants.LockScreenGeneratedImageLifeTimeSpan)
                                    {
                                        string filePath = "LockScreenImages/" + file;
                                        deletedFiles.Add(filePath);
                                        storage.DeleteFile(filePath);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            // The list uses "LockScreenImages/name.jpg" paths, so callers can match them against
            // paths they hold for those images.
            return deletedFiles;
        }

        /// <summary>
        /// Saves the bitmap as a JPEG at its full pixel size with quality 100. A blank file name
        /// returns without touching storage.
        /// </summary>
        public static void WriteImage(string folderName, string fileName, System.Windows.Media.Imaging.WriteableBitmap image)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Only the folder is created from folderName. The file itself is opened by
                        // fileName alone, so fileName must already hold the full relative path,
                        // including the folder.
                        if (!storage.DirectoryExists(folderName))
                        {
                            storage.CreateDirectory(folderName);
                        }
                        // Deleting first means the file is created fresh, so OpenOrCreate never
                        // leaves old bytes after the end of a shorter new JPEG.
                        if (storage.FileExists(fileName))
                        {
                            storage.DeleteFile(fileName);
                        }
                        using (var fileStream = storage.OpenFile(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            // SaveJpeg takes the target width and height, an orientation of 0 and
                            // a quality of 100. Passing PixelWidth and PixelHeight keeps the image
                            // unscaled.
                            image.SaveJpeg(fileStream, image.PixelWidth, image.PixelHeight, 0, 100);
                            fileStream.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }
        #endregion Isolated Storage Management Methods

        #region ApplicationSettings
        /// <summary>
        /// Reads a setting that SetApplicationSettingsValue stored as a JSON string and
        /// deserializes it into T. A null stored value, a deserialize error or any other exception
        /// yields default(T) and false.
        /// </summary>
        public static bool TryGetApplicationSettingsValue<T>(this string key, out T value)
        {
            try
            {
                lock (padlock)
                {
                    // Local settings are not isolated storage, but the shared lock still
                    // serializes these accesses with every file operation.
                    var valueJson = ApplicationData.Current.LocalSettings.Values[key];
                    if (valueJson != null)
                    {
                        // The stored value is turned back into a string and parsed as JSON. For
                        // example, the int 5 was stored as "5" and reads back as 5. A stored null
                        // was saved as the text "null", which reads back as default(T) with true.
                        value = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(valueJson.ToString());
                        return true;
                    }
                    else
                    {
                        value = default(T);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Stores any value as its JSON text under the key, overwriting an earlier value.
        /// Serialization errors are only logged, leaving the previous value in place.
        /// </summary>
        public static void SetApplicationSettingsValue(this string key, object value)
        {
            try
            {
                lock (padlock)
                {
                    ApplicationData.Current.LocalSettings.Values[key] = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }
        #endregion ApplicationSettings

        /// <summary>
        /// Returns the bare names of the files directly inside the folder. An existing empty folder
        /// gives an empty array, while a missing folder or an error gives null.
        /// </summary>
        public static string[] FilesInDirectory(string folder)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userFile.DirectoryExists(folder))
                        {
                            var fileNames = userFile.GetFileNames($"{folder}\\*");
                            return fileNames;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself. Each immediate subfolder loses its files
        /// and is then removed, and after that the folder's own files are deleted.
        /// </summary>
        public static void DeleteDirectoryContent(string folder)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Only one level of subfolders is handled.
                        // IsolatedStorageFile.DeleteDirectory requires an empty directory, so a
                        // subfolder that has its own subfolders makes the delete throw. That
                        // exception ends the whole method and is logged.
                        var directories = userFile.GetDirectoryNames($"{folder}\\*");
                        foreach (var directoryName in directories)
                        {
                            string directoryPath = Path.Combine(folder, directoryName);
                            if (userFile.DirectoryExists(directoryPath))
                            {
                                var files = userFile.GetFileNames($"{directoryPath}\\*");
                                files.ForEach(f =>
                                {
                                    userFile.DeleteFile(Path.Combine(directoryPath, f));
                                });
                                userFile.DeleteDirectory(directoryPath);
                            }
                        }
                        // The top-level files are deleted last, after the subfolders are gone.
                        var folderFiles = userFile.GetFileNames($"{folder}\\*");
                        folderFiles.ForEach(f =>
                        {
                            userFile.DeleteFile(Path.Combine(folder, f));
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Removes the folder after deleting its files. A missing folder does nothing.
        /// </summary>
        public static void DeleteDirectory(string folder)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userFile.DirectoryExists(folder))
                        {
                            var files = userFile.GetFileNames($"{folder}\\*");
                            files.ForEach(f =>
                            {
                                userFile.DeleteFile(Path.Combine(folder, f));
                            });
                            // This succeeds only if the folder now has no subfolders either, since
                            // the store refuses to delete a non-empty directory. A failure is
                            // logged and leaves the files already deleted gone.
                            userFile.DeleteDirectory(folder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Overwrites the file with the content followed by a newline by passing FileMode.Create to
        /// the mode-taking overload, which also takes the lock.
        /// </summary>
        public static void SaveFile(this string filePath, string fileContent)
        {
            try
            {
                SaveFile(filePath, fileContent, FileMode.Create);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Copies from the source's current position to its end in 32 KB chunks. It neither rewinds
        /// nor disposes either stream. For example, 70,000 bytes are read as 32,768, then 32,768,
        /// then 4,464, and a final read of 0 ends the loop.
        /// </summary>
        private static void CopyStream(Stream source, Stream destination)
        {
            byte[] buffer = new byte[32768]; //32KB
            while (true)
            {
                // Read may return fewer bytes than asked for, so only bytesRead bytes are written
                // each round.
                int bytesRead = source.Read(buffer, 0, buffer.Length);
                if (bytesRead <= 0)
                {
                    break;
                }

                destination.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Writes the content plus a line break using the given mode. Create overwrites, and Append
        /// adds a line to the end. The parent directory is not created here, so a missing one makes
        /// the open fail, and that is only logged.
        /// </summary>
        public static void SaveFile(string filePath, string fileContent, FileMode mode)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The stream is disposed by this using, but the writer is not. The Flush
                        // below is what pushes the buffered text into the file before the stream
                        // closes.
                        using (Stream fileStream = new IsolatedStorageFileStream(filePath, mode, userFile))
                        {
                            StreamWriter writer = new StreamWriter(fileStream);
                            writer.WriteLine(fileContent);
                            writer.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the whole file as text. A missing file or a read error gives null, whereas
        /// LoadFile gives an empty string in the same cases.
        /// </summary>
        public static string ReadFileContents(string filePath)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userFile.FileExists(filePath))
                        {
                            // The stream is disposed through the StreamReader's using, because
                            // disposing the reader closes the stream it wraps.
                            Stream stream = new IsolatedStorageFileStream(filePath, FileMode.Open, userFile);
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                var results = reader.ReadToEnd();
                                return results;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns every byte of the file, or null when the file is missing or reading fails.
        /// </summary>
        internal static byte[] LoadBinaryFile(string filePath)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userFile.FileExists(filePath))
                        {
                            Stream myStream = userFile.OpenFile(filePath, FileMode.Open, FileAccess.Read);
                            using (BinaryReader reader = new BinaryReader(myStream))
                            {
                                // The whole length is requested in one call, cast to int because
                                // ReadBytes takes an int count.
                                var data = reader.ReadBytes((int)myStream.Length);
                                return data;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Finds the text file with the greatest name and returns at most its last maximumLines
        /// lines in file order. Null means the directory is missing, no file matched, or an error
        /// occurred.
        /// </summary>
        internal static IList<string> LoadLatestFileContents(string folder, int maximumLines)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // not existing directory?
                        if (!userFile.DirectoryExists(folder))
                        {
                            return null;
                        }

                        // existing directory, but no files?
                        var logFiles = userFile.GetFileNames($"{folder}*.txt");
                        // GetFileNames is given the folder with "*.txt" appended directly, so a
                        // folder ending in a separator lists the .txt files inside it. The empty
                        // check returns null rather than an empty list.
                        if (logFiles == null || logFiles.Length == 0)
                        {
                            return null;
                        }

                        // there's something, get the latest file in the folder
                        var latestFile = string.Empty;
                        // The "latest" file is the one whose name compares greatest as a string,
                        // starting from an empty string that any non-empty name beats. For
                        // example, "log-0010.txt" wins over "log-0003.txt", so names need
                        // fixed-width sortable parts for this to pick the newest.
                        foreach (var file in logFiles)
                        {
                            if (string.Compare(file, latestFile) > 0)
                            {
                                latestFile = file;
                            }
                        }

                        // no file?
                        if (string.IsNullOrWhiteSpace(latestFile))
                        {
                            return null;
                        }

                        // file ok, read the content
                        latestFile = Path.Combine(folder, latestFile);
                        if (userFile.FileExists(latestFile))
                        {
                            // The queue works as a sliding window over the file so that memory
                            // stays at maximumLines lines, however long the file is.
                            var lines = new Queue<string>();
                            int lineCount = 0;
                            string line;
                            using (var reader = new StreamReader(userFile.OpenFile(latestFile, FileMode.Open, FileAccess.Read)))
                            {
                                line = reader.ReadLine();
                                while (line != null)
                                {
                                    // For example, with maximumLines 3 and lines a, b, c, d, e,
                                    // the count fills at c. Then d pushes out a and e pushes out
                                    // b, leaving c, d, e. With maximumLines zero or less, the
                                    // first line calls Dequeue on an empty queue, which throws,
                                    // and the catch then returns null.
                                    if (lineCount < maximumLines)
                                    {
                                        lineCount++;
                                    }
                                    else
                                    {
                                        lines.Dequeue();
                                    }
                                    lines.Enqueue(line);
                                    line = reader.ReadLine();
                                }
                            }

                            // ToList keeps queue order, oldest to newest, so the result reads in
                            // the same order as the file.
                            return lines.ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the file's full text, or an empty string when the file is missing or reading
        /// fails. An empty file and a missing file therefore give the same result.
        /// </summary>
        internal static string LoadFile(this string filePath)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile userFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userFile.FileExists(filePath))
                        {
                            using (var reader = new StreamReader(userFile.OpenFile(filePath, FileMode.Open, FileAccess.Read)))
                            {
                                var content = reader.ReadToEnd();
                                return content;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes the file if it exists. A missing file is a no-op, and errors are only logged.
        /// </summary>
        internal static void DeleteFile(this string path)
        {
            try
            {
                lock (padlock)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storage.FileExists(path))
                        {
                            storage.DeleteFile(path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }
    }
}
