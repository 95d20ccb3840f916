// Stand-in for the WinRT application data store: local settings kept as JSON in the data folder,
// written through on every change so they survive a restart.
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
