// Stand-in for the phone's System.Environment.OSVersion: on this machine that gives the Linux kernel's version, so the
// phone's own (Windows Phone 8.0) is given here for the app to read instead.
using System;

namespace Phone.Stubs
{
    public static class PhoneOS
    {
        public static readonly OperatingSystem OSVersion = new OperatingSystem(PlatformID.WinCE, new Version(8, 0));
    }
}
