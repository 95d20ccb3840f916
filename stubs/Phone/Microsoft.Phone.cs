// Stand-in for the phone's Microsoft.Phone namespaces the app uses: page orientation, device properties and the
// application bar's buttons and menu items; the network type, and the locale's alphabet groups.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        PortraitUp = 5,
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

namespace Microsoft.Phone.Shell
{
    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Wireless80211 = 71
    }

    /// <summary>This machine's connection counts as wireless LAN (the app then uploads videos at once).</summary>
    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.None; }
        }
    }
}

namespace Microsoft.Phone.Globalization
{
    /// <summary>The alphabet groups of a jump list: "#", the letters A-Z and the globe group for everything else.</summary>
    public class SortedLocaleGrouping
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";
        private readonly List<string> groupDisplayNames = new List<string>();

        public SortedLocaleGrouping(CultureInfo culture)
        {
            groupDisplayNames.Add("#");
            foreach (char letter in Letters)
            {
                groupDisplayNames.Add(letter.ToString());
            }
            groupDisplayNames.Add("\U0001F310");
        }

        public IList<string> GroupDisplayNames
        {
            get { return groupDisplayNames; }
        }

        public bool SupportsPhonetics
        {
            get { return false; }
        }

        public int GetGroupIndex(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            char first = char.ToLowerInvariant(value.Normalize(System.Text.NormalizationForm.FormD)[0]);
            if (char.IsDigit(first) || char.IsPunctuation(first) || char.IsSymbol(first) || char.IsWhiteSpace(first))
            {
                return 0;
            }
            int letter = Letters.IndexOf(first);
            return letter >= 0 ? letter + 1 : groupDisplayNames.Count - 1;
        }
    }
}
