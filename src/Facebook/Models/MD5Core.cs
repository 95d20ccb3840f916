using System.Security.Cryptography;
using System.Text;

namespace Facebook.Models
{
    /// <summary>
    /// MD5 of a string's UTF-8 bytes, for request signatures.
    /// </summary>
    public static class MD5Core
    {
        public static byte[] GetHash(string input)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(input));
        }
    }
}
