// Stand-in for the phone's Microsoft.Phone namespaces the app uses: page orientation, device properties and the
// application bar's buttons and menu items.
using System;
using System.Diagnostics;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>The device's properties, read from this machine's process where they exist.</summary>
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value))
            {
                throw new ArgumentOutOfRangeException("propertyName");
            }
            return value;
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            var process = Process.GetCurrentProcess();
            switch (propertyName)
            {
                case "ApplicationCurrentMemoryUsage":
                    propertyValue = process.WorkingSet64;
                    return true;
                case "ApplicationPeakMemoryUsage":
                    propertyValue = process.PeakWorkingSet64;
                    return true;
                case "DeviceTotalMemory":
                    propertyValue = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                    return true;
                case "DeviceUniqueId":
                    propertyValue = global::Phone.Stubs.DeviceId.Bytes;
                    return true;
            }
            propertyValue = null;
            return false;
        }
    }
}

namespace Microsoft.Phone.Maps.Controls
{
    // The app imports this namespace without using a type of it; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Phone.Tasks
{
    // The app imports this namespace in parts that use no type of it yet; the marker keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBarIconButton
    {
    }

    public class ApplicationBarMenuItem
    {
    }
}
