// Stand-in for the WinRT storage namespaces: local settings kept as JSON in the data folder, written through on
// every change so they survive a restart; files and folders on this machine's disk (ms-appx: is the app's folder,
// KnownFolders.SavedPictures a folder of the data folder, its new files recorded in PhoneStore.SavedPictures); the
// stream types, each a .NET stream underneath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Phone.Stubs;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    /// <summary>
    /// Imitates WinRT storage on the local disk: settings are saved to JSON with their type names
    /// after every write, files and folders are plain paths, and each stream wraps a .NET stream
    /// that the extension methods return.
    /// </summary>
    public class ApplicationData
    {
        private static ApplicationData current;

        private ApplicationData()
        {
            LocalSettings = new ApplicationDataContainer(PhoneData.PathOf("local-settings.json"));
        }

        public static ApplicationData Current
        {
            get { return current ?? (current = new ApplicationData()); }
        }

        public ApplicationDataContainer LocalSettings { get; private set; }
    }

    public class ApplicationDataContainer
    {
        public ApplicationDataContainer(string path)
        {
            Values = new PropertySet(path);
        }

        public PropertySet Values { get; private set; }
    }

    /// <summary>A string-keyed set of simple values saved with their type names.</summary>
    public class PropertySet
    {
        private readonly string path;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly object padlock = new object();

        public PropertySet(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                var saved = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
                foreach (var pair in saved)
                {
                    values[pair.Key] = JsonSerializer.Deserialize(pair.Value[1], Type.GetType(pair.Value[0]));
                }
            }
        }

        public object this[string key]
        {
            get { lock (padlock) { object value; return values.TryGetValue(key, out value) ? value : null; } }
            set { lock (padlock) { values[key] = value; Save(); } }
        }

        public void Add(KeyValuePair<string, object> item)
        {
            lock (padlock) { values.Add(item.Key, item.Value); Save(); }
        }

        public bool ContainsKey(string key)
        {
            lock (padlock) { return values.ContainsKey(key); }
        }

        public bool TryGetValue(string key, out object value)
        {
            lock (padlock) { return values.TryGetValue(key, out value); }
        }

        private void Save()
        {
            var saved = new Dictionary<string, string[]>();
            foreach (var pair in values)
            {
                if (pair.Value != null)
                {
                    saved[pair.Key] = new[] { pair.Value.GetType().AssemblyQualifiedName, JsonSerializer.Serialize(pair.Value, pair.Value.GetType()) };
                }
            }
            File.WriteAllText(path, JsonSerializer.Serialize(saved));
        }
    }
}

namespace Windows.Storage
{
    public interface IStorageItem
    {
        string Path { get; }
    }

    /// <summary>A file on this machine's disk.</summary>
    public sealed class StorageFile : IStorageItem
    {
        internal StorageFile(string path)
        {
            Path = global::System.IO.Path.GetFullPath(path);
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return global::System.IO.Path.GetFileName(Path); }
        }

        public string DisplayName
        {
            get { return global::System.IO.Path.GetFileNameWithoutExtension(Path); }
        }

        public string ContentType
        {
            get
            {
                switch (global::System.IO.Path.GetExtension(Path).ToLowerInvariant())
                {
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    case ".png":
                        return "image/png";
                    case ".gif":
                        return "image/gif";
                    case ".mov":
                        return "video/quicktime";
                    case ".wmv":
                        return "video/x-ms-wmv";
                    default:
                        // Any extension not listed gives video/mp4 here, while the platform
                        // reports the file's own type.
                        return "video/mp4";
                }
            }
        }

        public StorageItemContentProperties Properties
        {
            get { return new StorageItemContentProperties(Path); }
        }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return Async.Result(() => File.Exists(path) ? new StorageFile(path) : throw new FileNotFoundException("File not found.", path));
        }

        /// <summary>ms-appx:/// names a file of the installed app's folder.</summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            // The scheme and host are not checked, so any URI's path is looked up under the app
            // folder, while the platform accepts only application URIs here.
            return GetFileFromPathAsync(global::System.IO.Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return Async.Result(() => new BasicProperties(new FileInfo(Path)));
        }

        /// <summary>The thumbnail is the picture itself.</summary>
        public IAsyncOperation<StorageItemThumbnail> GetThumbnailAsync(ThumbnailMode mode)
        {
            // The mode is ignored and the bytes are not scaled, while the platform returns a
            // thumbnail sized for the mode.
            return Async.Result(() => new StorageItemThumbnail(File.ReadAllBytes(Path)));
        }
    }

    public sealed class StorageFolder : IStorageItem
    {
        private readonly List<string> record;

        internal StorageFolder(string path, List<string> record = null)
        {
            Path = global::System.IO.Path.GetFullPath(path);
            this.record = record;
        }

        public string Path { get; private set; }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return Async.Result<IReadOnlyList<StorageFile>>(() => Directory.GetFiles(Path).OrderBy(f => f).Select(f => new StorageFile(f)).ToList());
        }

        /// <summary>Creates an empty file; fails if one of the name is there.</summary>
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName)
        {
            return Async.Result(() =>
            {
                Directory.CreateDirectory(Path);
                string path = global::System.IO.Path.Combine(Path, desiredName);
                new FileStream(path, FileMode.CreateNew).Dispose();
                if (record != null)
                {
                    PhoneStore.Record(record, path);
                }
                return new StorageFile(path);
            });
        }
    }

    public static class KnownFolders
    {
        public static StorageFolder SavedPictures
        {
            get { return new StorageFolder(PhoneData.PathOf("SavedPictures"), PhoneStore.SavedPictures); }
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public enum ThumbnailMode
    {
        PicturesView = 0,
        SingleItem = 5
    }

    public enum PhotoOrientation
    {
        Unspecified = 0,
        Rotate180 = 3,
        Rotate270 = 6,
        Rotate90 = 8
    }

    public sealed class BasicProperties
    {
        internal BasicProperties(FileInfo file)
        {
            Size = (ulong)file.Length;
        }

        public ulong Size { get; private set; }
    }

    public sealed class ImageProperties
    {
        internal ImageProperties(PhotoOrientation orientation)
        {
            Orientation = orientation;
        }

        public PhotoOrientation Orientation { get; private set; }
    }

    public sealed class StorageItemContentProperties
    {
        private readonly string path;

        internal StorageItemContentProperties(string path)
        {
            this.path = path;
        }

        /// <summary>The orientation is read from the picture's EXIF data.</summary>
        public IAsyncOperation<ImageProperties> GetImagePropertiesAsync()
        {
            return Async.Result(() =>
            {
                using (var codec = SkiaSharp.SKCodec.Create(path))
                {
                    // SKEncodedOrigin has the EXIF orientation values, as PhotoOrientation has.
                    return new ImageProperties(codec == null ? PhotoOrientation.Unspecified : (PhotoOrientation)(int)codec.EncodedOrigin);
                }
            });
        }
    }

    /// <summary>A thumbnail: the picture's bytes in memory.</summary>
    public sealed class StorageItemThumbnail : IRandomAccessStream
    {
        internal StorageItemThumbnail(byte[] bytes)
        {
            Stream = new MemoryStream(bytes);
        }

        public Stream Stream { get; private set; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace Windows.Storage.Search
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream : IDisposable
    {
    }

    public interface IOutputStream : IDisposable
    {
    }

    /// <summary>Every stream of the stand-in carries the .NET stream it reads or writes.</summary>
    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        Stream Stream { get; }
    }

    internal sealed class StreamAdapter : IRandomAccessStream
    {
        public StreamAdapter(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this StorageFile file)
        {
            return Task.FromResult<Stream>(File.OpenRead(file.Path));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file)
        {
            return Task.FromResult<Stream>(new FileStream(file.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        }
    }

    public static class WindowsRuntimeStreamExtensions
    {
        public static IInputStream AsInputStream(this Stream stream)
        {
            return new StreamAdapter(stream);
        }

        public static Stream AsStreamForRead(this IInputStream stream)
        {
            return ((IRandomAccessStream)stream).Stream;
        }

        public static Stream AsStream(this IRandomAccessStream stream)
        {
            return stream.Stream;
        }
    }
}
