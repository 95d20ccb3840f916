namespace Facebook.Utils
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using CustomExtensions = Facebook.Extensions;

    public static class StringExtensions
    {
        private static readonly char[] ObjectIdDelimiter = new[] { '_' };
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Removes multiple spaces/tabs/linefeeds. Only removes 2 or more new white spaces.
        /// </summary>
        /// <param name="text">The text to trim.</param>
        /// <returns>A trimmed version of the string.</returns>
        public static string TrimText(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            const string WhiteSpacePattern = @"( |\t){2,}";
            const string LineFeedPattern = @"(\r|\n|\r\n){2,}";
            text = Regex.Replace(text, WhiteSpacePattern, " ");
            text = Regex.Replace(text, LineFeedPattern, Environment.NewLine);

            // remove any line feeds or space at the start or end
            text = text.Trim();

            return text;
        }

        /// <summary>
        /// Determines whether source contains the toCheck, ignoring case and non-spacing characters.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <param name="toCheck">String to check.</param>
        /// <param name="cultureInfo">Culture info</param>
        /// <returns>True if source contains toCheck, false otherwise.</returns>
        public static bool Contains(this string source, string toCheck, CultureInfo cultureInfo)
        {
            var compareInfo = cultureInfo.CompareInfo;
            const CompareOptions compareOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;
            return compareInfo.IndexOf(source, toCheck, compareOptions) > -1;
        }

        /// <summary>
        /// Determines whether source begins with the toCheck, ignoring case and non-spacing characters.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <param name="toCheck">String to check.</param>
        /// <param name="cultureInfo">Culture info</param>
        /// <returns>True if source starts with toCheck, false otherwise.</returns>
        public static bool StartsWith(this string source, string toCheck, CultureInfo cultureInfo)
        {
            var compareInfo = cultureInfo.CompareInfo;
            const CompareOptions compareOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;
            return compareInfo.IsPrefix(source, toCheck, compareOptions);
        }

        /// <summary>
        /// Relative to now string: e.g. 'Yesterday at 3:45pm'
        /// </summary>
        public static string RelativeDateTime(this string dateStr)
        {
            try
            {
                if (string.IsNullOrEmpty(dateStr))
                {
                    return null;
                }

                DateTime dt;
                return DateTime.TryParse(dateStr, out dt) ? dt.RelativeDateTime() : string.Empty;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a number of seconds since 1/1/1970 (UTC) to a local date and time.
        /// </summary>
        /// <param name="secondsSince_1_1_1970">The number of seconds since 1/1/1970.</param>
        /// <returns>The local date and time.</returns>
        public static DateTime ToDateTime(this string secondsSince_1_1_1970)
        {
            return UnixEpoch.Add(TimeSpan.FromSeconds(ulong.Parse(secondsSince_1_1_1970))).ToLocalTime();
        }

        public static string GetObjectId(this string postId)
        {
            if (string.IsNullOrWhiteSpace(postId))
            {
                return string.Empty;
            }

            var ids = postId.Split(ObjectIdDelimiter, StringSplitOptions.RemoveEmptyEntries);
            if (ids.Length != 2)
            {
                return string.Empty;
            }

            return ids[1];
        }

        public static bool EnumTryParse<T>(this string enumText, bool ignoreCase, out T enumValue) where T : struct
        {
            return Enum.TryParse<T>(enumText, ignoreCase, out enumValue);
        }
    }
}
