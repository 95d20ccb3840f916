// Stand-in for what the phone shows outside the app (toasts, tiles, lock screen, launched tasks, saved pictures,
// background-task requests): each is recorded here so the host and the tests can list it.
using System.Collections.Generic;

namespace Phone.Stubs
{
    public static class PhoneStore
    {
        public static readonly List<string> Toasts = new List<string>();

        /// <summary>Tile updates: "navigation uri | tile data".</summary>
        public static readonly List<string> Tiles = new List<string>();

        /// <summary>Lock-screen images set, newest last.</summary>
        public static readonly List<string> LockScreen = new List<string>();

        /// <summary>Launchers and choosers shown, and URIs launched.</summary>
        public static readonly List<string> Launched = new List<string>();

        /// <summary>Pictures saved to the media library (file paths under the data folder).</summary>
        public static readonly List<string> SavedPictures = new List<string>();

        /// <summary>Names of background-task registrations whose application trigger asked to run.</summary>
        public static readonly List<string> BackgroundTaskRequests = new List<string>();

        public static void Record(List<string> list, string entry)
        {
            lock (list)
            {
                list.Add(entry);
            }
        }
    }
}
