// Stand-in for the phone's storage root: every setting and file the phone stand-in keeps lives under one
// data folder, taken from the PHONE_DATA_DIR environment variable (default: ./phone-data), with isolated storage
// under it (its Shared/ShellContent folder made, as the phone has it).
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.Json;

namespace Phone.Stubs
{
    public static class PhoneData
    {
        private static string folder;

        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    Folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR") ?? Path.Combine(Environment.CurrentDirectory, "phone-data");
                }
                return folder;
            }
            set
            {
                folder = Path.GetFullPath(value);
                Directory.CreateDirectory(folder);
                // IsolatedStorageFile keeps its files under the user's local application data folder.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
                // The phone's isolated storage always has the folder the tile images are written to.
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.CreateDirectory("Shared/ShellContent");
                }
            }
        }

        public static string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>Reads a JSON file of the data folder; a missing file gives a new T.</summary>
        internal static T Load<T>(string name) where T : new()
        {
            string path = PathOf(name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : new T();
        }

        internal static void Save<T>(string name, T value)
        {
            File.WriteAllText(PathOf(name), JsonSerializer.Serialize(value));
        }
    }
}
