// Stand-in for the WinRT storage namespaces: local settings kept as JSON in the data folder, written through on
// every change so they survive a restart; files on this machine's disk; the input-stream type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Phone.Stubs;

namespace Windows.Storage
{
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
    /// <summary>A file on this machine's disk.</summary>
    public sealed class StorageFile
    {
        private StorageFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string ContentType
        {
            get
            {
                switch (System.IO.Path.GetExtension(Path).ToLowerInvariant())
                {
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    case ".png":
                        return "image/png";
                    case ".mov":
                        return "video/quicktime";
                    case ".wmv":
                        return "video/x-ms-wmv";
                    default:
                        return "video/mp4";
                }
            }
        }

        public static Windows.Foundation.IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return new Windows.Foundation.AsyncOperation<StorageFile>(System.Threading.Tasks.Task.FromResult(new StorageFile(path)));
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream
    {
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static System.Threading.Tasks.Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.StorageFile file)
        {
            return System.Threading.Tasks.Task.FromResult<Stream>(File.OpenRead(file.Path));
        }
    }
}
