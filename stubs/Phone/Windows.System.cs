// Stand-in for Windows.System and the phone's lock screen: launched URIs recorded in PhoneStore.Launched, the app's
// memory use, and the lock-screen provider and image (kept in the data folder, lock-screen.json; each image set is
// recorded in PhoneStore.LockScreen).
using System;
using System.Diagnostics;
using Phone.Stubs;
using Windows.Foundation;

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            PhoneStore.Record(PhoneStore.Launched, "Uri " + uri);
            return Async.Result(true);
        }
    }

    public static class MemoryManager
    {
        public static ulong AppMemoryUsage
        {
            get { return (ulong)Process.GetCurrentProcess().WorkingSet64; }
        }
    }
}

namespace Windows.Phone.System.UserProfile
{
    public enum LockScreenRequestResult
    {
        Granted = 1
    }

    /// <summary>The user grants the request at once: the app becomes the lock-screen provider.</summary>
    public static class LockScreenManager
    {
        public static bool IsProvidedByCurrentApplication
        {
            get { return LockScreen.Load().Provided; }
        }

        public static IAsyncOperation<LockScreenRequestResult> RequestAccessAsync()
        {
            LockScreen.Saved saved = LockScreen.Load();
            saved.Provided = true;
            LockScreen.Save(saved);
            return Async.Result(LockScreenRequestResult.Granted);
        }
    }

    public static class LockScreen
    {
        private const string FileName = "lock-screen.json";

        public static Uri GetImageUri()
        {
            string image = Load().Image;
            return image != null ? new Uri(image, UriKind.RelativeOrAbsolute) : null;
        }

        public static void SetImageUri(Uri uri)
        {
            Saved saved = Load();
            if (!saved.Provided)
            {
                throw new InvalidOperationException("The app is not the lock screen provider.");
            }
            saved.Image = uri.OriginalString;
            Save(saved);
            PhoneStore.Record(PhoneStore.LockScreen, uri.OriginalString);
        }

        internal static Saved Load()
        {
            lock (FileName)
            {
                return PhoneData.Load<Saved>(FileName);
            }
        }

        internal static void Save(Saved saved)
        {
            lock (FileName)
            {
                PhoneData.Save(FileName, saved);
            }
        }

        internal sealed class Saved
        {
            public bool Provided { get; set; }
            public string Image { get; set; }
        }
    }
}
