using System;
using System.IO;
using System.Runtime.CompilerServices;
using Phone.Stubs;

namespace Facebook.Tests
{
    internal static class TestSetup
    {
        /// <summary>Every test run keeps the phone's settings and files in a folder of its own.</summary>
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            PhoneData.Folder = Path.Combine(Path.GetTempPath(), "phone-tests-" + Guid.NewGuid().ToString("N"));
        }
    }
}
