/*
 * Adds Uri helpers: a SHA-1 based hex string of the URI's original text, and a parser that turns
 * the query part of an absolute or relative URI into a key/value dictionary. Both query paths use
 * the same split rules. The file also declares two small interfaces, one for binary write/read and
 * one for removing listeners.
 */
namespace Facebook.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Extension methods for the <see cref="Uri"/> class.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Returns the SHA-1 hash value for a URI.
        /// </summary>
        /// <param name="uri">The URI whose hash value is being returned.</param>
        /// <returns>The SHA-1 hash value of the URI.</returns>
        public static string GetHash(this Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // Hashes the UTF-16 little-endian bytes of OriginalString, so two URIs that differ
            // only in escaping or letter case hash differently.
            var bytes = System.Text.Encoding.Unicode.GetBytes(uri.OriginalString);
            SHA1 sha1 = new SHA1Managed();
            byte[] hash = sha1.ComputeHash(bytes);
            // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves
            // 40 characters for the 20-byte SHA-1 value.
            string result = BitConverter.ToString(hash);
            return result.Replace("-", string.Empty);
        }

        public static Dictionary<string, string> QueryStringToDictionary(this Uri uri)
        {
            // Uri.Query throws for relative URIs, so those are parsed from the string form
            // instead.
            if (!uri.IsAbsoluteUri)
            {
                return GetQueryStringFromRelativeUri(uri);
            }

            if (!string.IsNullOrEmpty(uri.Query))
            {
                // Query includes the leading '?', which Substring(1) drops; HTML-escaped '&amp;'
                // separators are turned back into '&' before splitting.
                string[] queryStringPairs = uri.Query.Replace("&amp;", "&").Substring(1).Split('&');
                // Each pair splits on the first '=' only, so 'a=b=c' gives key a with value 'b=c',
                // and a bare 'a' gives an empty value; for repeated keys the last occurrence wins.
                // Values are not URL-decoded.
                return queryStringPairs
                    .Select(s => s.Split(new[] { '=' }, 2))
                    .GroupBy(p => p[0])
                    .ToDictionary(g => g.Key, g => g.Last().Length == 2 ? g.Last()[1] : string.Empty);
            }

            return new Dictionary<string, string>();
        }

        private static Dictionary<string, string> GetQueryStringFromRelativeUri(Uri uri)
        {
            var uriString = uri.ToString();
            var index = uriString.IndexOf("?");

            // Get the data string and normalize the data
            var dataString = uriString.Replace("&amp;", "&");

            // Requires a '?' that is not the last character; otherwise an empty dictionary is
            // returned.
            if (index > -1 && index + 1 < dataString.Length)
            {
                string[] queryStringPairs = dataString.Substring(index + 1).Split('&');
                return queryStringPairs
                    .Select(s => s.Split(new[] { '=' }, 2))
                    .GroupBy(p => p[0])
                    .ToDictionary(g => g.Key, g => g.Last().Length == 2 ? g.Last()[1] : string.Empty);
            }

            return new Dictionary<string, string>();
        }
    }

    public interface IBinarySerializable
    {
        void Write(BinaryWriter writer);

        void Read(BinaryReader reader);
    }

    public interface IRemoveListeners
    {
         void RemoveListeners();
    }
}
