// Stand-in for the phone's device identity: 20 random bytes made once and kept in the data folder.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Phone.Stubs
{
    public static class DeviceId
    {
        public static byte[] Bytes
        {
            get { return ReadOrCreate("device-id", 20); }
        }

        internal static byte[] ReadOrCreate(string name, int length)
        {
            string path = PhoneData.PathOf(name);
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(length));
            }
            return File.ReadAllBytes(path);
        }
    }
}
