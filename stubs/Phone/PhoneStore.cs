// Stand-in for what the phone shows outside the app (toasts, and later tiles, lock screen, launched tasks):
// each is recorded here so the host and the tests can list it.
using System.Collections.Generic;

namespace Phone.Stubs
{
    public static class PhoneStore
    {
        public static readonly List<string> Toasts = new List<string>();

        public static void Record(List<string> list, string entry)
        {
            lock (list)
            {
                list.Add(entry);
            }
        }
    }
}
