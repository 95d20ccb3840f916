// Stand-in for the phone's ProtectedData: protects bytes with AES under a device key kept in the data folder.
using System;
using System.IO;

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        /// <summary>
        /// optionalEntropy is ignored in this stub, unlike the phone's ProtectedData, where data
        /// protected with entropy unprotects only with the same entropy.
        /// </summary>
        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(userData, aes.IV);
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return result;
            }
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            using (var aes = CreateAes())
            {
                var iv = new byte[16];
                Array.Copy(encryptedData, iv, iv.Length);
                return aes.DecryptCbc(new ReadOnlySpan<byte>(encryptedData, iv.Length, encryptedData.Length - iv.Length), iv);
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = global::Phone.Stubs.DeviceId.ReadOrCreate("device-key", 32);
            return aes;
        }
    }
}
