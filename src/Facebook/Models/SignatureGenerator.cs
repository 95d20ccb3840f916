/*
 * Builds a request signature from a parameter dictionary and a secret. Keys are sorted with the
 * default string comparer, and each pair is appended as key=value with no separator. The secret
 * goes last, and the trimmed string is hashed by MD5Core.GetHash. For example, {b:"2", a:"1"} with
 * secret "s" hashes "a=1b=2s".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;

namespace Facebook.Models
{
    public class SignatureGenerator
    {
        public static string GenerateSignature(IDictionary<string, string> parameters, string secret)
        {
            var builder = new StringBuilder();
            List<string> sortedKeys = ParameterDictionaryToList(parameters);
            sortedKeys.Sort();
            foreach (var key in sortedKeys)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{0}={1}", key, parameters[key]));
            }
            builder.Append(secret);
            // Trim applies to the whole string, so leading whitespace in the first key and
            // trailing whitespace in the secret are not hashed.
            var result = MD5Core.GetHash(builder.ToString().Trim());
            builder = new StringBuilder();
            foreach (var b in result)
            {
                // Each byte becomes two lowercase hex digits, so a 16-byte hash gives 32
                // characters.
                builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        private static List<string> ParameterDictionaryToList(IEnumerable<KeyValuePair<string, string>> parameterDictionary)
        {
            return parameterDictionary.Select(kvp => string.Format(CultureInfo.InvariantCulture, "{0}", kvp.Key)).ToList();
        }
    }
}
