// Stand-in for the phone's Microsoft.Phone.Shell services (not the application bar, tray and progress indicator):
// tiles and toasts recorded in PhoneStore, and the application service with its lifetime events, which the host raises.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Phone.Stubs;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }

        /// <summary>The properties that are set, as "Name=value; ...".</summary>
        public override string ToString()
        {
            // Reads every public instance property by reflection and drops those that are null. So
            // an unset Count (int?) is left out, while IconicTileData's BackgroundColor, a struct,
            // is always listed.
            var parts = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new { p.Name, Value = p.GetValue(this) })
                .Where(p => p.Value != null)
                .Select(p => p.Name + "=" + (p.Value is IEnumerable<Uri> uris ? string.Join(", ", uris) : p.Value));
            return GetType().Name + ": " + string.Join("; ", parts);
        }
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
        public string WideBackContent { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri IconImage { get; set; }
        public Uri SmallIconImage { get; set; }
        public System.Windows.Media.Color BackgroundColor { get; set; }
        public string WideContent1 { get; set; }
        public string WideContent2 { get; set; }
        public string WideContent3 { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public IEnumerable<Uri> CycleImages { get; set; }
    }

    /// <summary>A tile on the start screen. The app's primary tile (navigation URI "/") is always pinned.</summary>
    public sealed class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };

        private ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (tiles) { return tiles.ToList(); } }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>The data last given to Update.</summary>
        public ShellTileData Data { get; private set; }

        /// <summary>Pins a secondary tile with that navigation URI (one tile per URI).</summary>
        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            // supportsWideTile is ignored here; on the phone it decides whether the tile may be
            // resized to wide.
            lock (tiles)
            {
                if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                {
                    throw new InvalidOperationException("A tile with this navigation URI is already pinned.");
                }
                tiles.Add(new ShellTile(navigationUri) { Data = initialData });
            }
            // Only recorded; the phone leaves the app for the start screen after pinning, but here
            // the app keeps running.
            PhoneStore.Record(PhoneStore.Tiles, navigationUri.OriginalString + " | pinned " + initialData);
        }

        /// <summary>Unpins a secondary tile; the primary tile cannot be unpinned.</summary>
        public void Delete()
        {
            lock (tiles)
            {
                // Index 0 is the primary tile the list is seeded with, and only Create adds tiles,
                // always at the end, so it stays first.
                if (tiles.IndexOf(this) == 0)
                {
                    throw new InvalidOperationException("The application's primary tile cannot be deleted.");
                }
                tiles.Remove(this);
            }
            PhoneStore.Record(PhoneStore.Tiles, NavigationUri.OriginalString + " | deleted");
        }

        public void Update(ShellTileData data)
        {
            Data = data;
            PhoneStore.Record(PhoneStore.Tiles, NavigationUri.OriginalString + " | " + data);
        }
    }

    public class ShellToast
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public Uri NavigationUri { get; set; }

        /// <summary>
        /// Recorded even while the app is in the foreground, unlike the phone, which shows a toast
        /// only from a background agent or while the app is not in front.
        /// </summary>
        public void Show()
        {
            PhoneStore.Record(PhoneStore.Toasts, Title + " | " + Content + " | " + (NavigationUri != null ? NavigationUri.OriginalString : string.Empty));
        }
    }

    public enum StartupMode
    {
        Launch,
        Activate
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The application's lifetime service. The host calls RaiseLaunching, RaiseDeactivated, RaiseActivated and RaiseClosing as the phone would;
    /// State keeps the page state across a deactivation within this process.
    /// </summary>
    public class PhoneApplicationService : System.Windows.IApplicationService
    {
        private static PhoneApplicationService current;

        public PhoneApplicationService()
        {
            State = new Dictionary<string, object>();
            current = this;
        }

        public static PhoneApplicationService Current
        {
            get { return current ?? new PhoneApplicationService(); }
        }

        public IDictionary<string, object> State { get; private set; }

        public StartupMode StartupMode { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<global::Windows.ApplicationModel.Activation.IActivatedEventArgs> ContractActivated;

        /// <summary>Nothing to start: the host raises the lifetime events itself.</summary>
        public void StartService(System.Windows.ApplicationServiceContext context)
        {
        }

        public void StopService()
        {
        }

        public void RaiseLaunching()
        {
            StartupMode = StartupMode.Launch;
            var handler = Launching;
            if (handler != null)
            {
                handler(this, new LaunchingEventArgs());
            }
        }

        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            StartupMode = StartupMode.Activate;
            var handler = Activated;
            if (handler != null)
            {
                handler(this, new ActivatedEventArgs(isApplicationInstancePreserved));
            }
        }

        public void RaiseDeactivated()
        {
            var handler = Deactivated;
            if (handler != null)
            {
                handler(this, new DeactivatedEventArgs());
            }
        }

        /// <summary>The phone activates the app for a contract (share target, appointment details).</summary>
        public void RaiseContractActivated(global::Windows.ApplicationModel.Activation.IActivatedEventArgs args)
        {
            var handler = ContractActivated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public void RaiseClosing()
        {
            var handler = Closing;
            if (handler != null)
            {
                handler(this, new ClosingEventArgs());
            }
        }
    }
}
