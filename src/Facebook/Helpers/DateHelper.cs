using System;

namespace Facebook.Helpers
{
    public static class DateHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly TimeSpan PstOffsetFromUtc = new TimeSpan(-8, 0, 0);
        private static readonly TimeSpan PdtOffsetFromUtc = new TimeSpan(-7, 0, 0);

        /// <summary>
        /// Convert a string of seconds since 1/1/1970 to DateTime.
        /// </summary>
        public static DateTime ConvertToDate(string secondsSince_1_1_1970)
        {
            return DateHelper.UnixEpoch.Add(TimeSpan.FromSeconds(ulong.Parse(secondsSince_1_1_1970))).ToLocalTime();
        }

        /// <summary>
        /// Converts a DateTime to unix time.
        /// </summary>
        public static string ConvertToUnixTime(this DateTime date)
        {
            return ((ulong)(date.ToUniversalTime() - UnixEpoch).TotalSeconds).ToString();
        }

        /*
         * Converts a datetime string to a DateTime object.
         * 
         * Supports DateTime, and long  formats.
         * If all fails, return DateTime.MinValue
         * */
        public static DateTime ConvertToDateTime(string dateTimeString)
        {
            DateTime vDateTime;
            if (DateTime.TryParse(dateTimeString, out vDateTime))
            {
                /* Supported conversion: DateTime */
            }
            else
            {
                /* Attempt to convert to seconds from 1970(mysql) date */
                ulong milliSec;
                if (ulong.TryParse(dateTimeString, out milliSec))
                {
                    vDateTime = DateHelper.UnixEpoch.Add(TimeSpan.FromSeconds(milliSec)).ToLocalTime();
                }
                else
                {
                    /* NOTE: Returning minimum datetime instead of null */
                    vDateTime = DateTime.MinValue;
                }
            }
            return vDateTime;
        }

        /// <summary>
        /// Converts a date string to a DateTime object.
        /// </summary>
        /// <param name="dateTimeString"></param>
        /// <param name="maxDateTime">Max allowed date</param>
        public static DateTime ConvertToDateTime(string dateTimeString, DateTime maxDateTime)
        {
            DateTime v = ConvertToDateTime(dateTimeString);
            return (v <= maxDateTime) ? v : maxDateTime;
        }

        /// <summary>
        /// Converts DateTime to a round-trip string which includes date, time and the local UTC offset,
        /// for example "2013-03-01T19:39:23.0000000-07:00".
        /// </summary>
        /// <param name="dateTime">The DateTime value to convert.</param>
        /// <returns>The date string including date, time and offset.</returns>
        public static string GetDateTimeString(DateTime dateTime)
        {
            DateTimeOffset offset = new DateTimeOffset(dateTime).ToLocalTime();
            // Use the round-trip format (o) to avoid losing fractions of a second.
            return offset.ToString("o");
        }

        /// <summary>
        /// Convert string representation of UTC seconds to a DateTime representation of PST time (-8:00), taking 
        /// into account daylight savings time - PDT (-7:00).
        /// 
        /// Our database stores all times in PST, so we need to convert UTC times to PST.
        /// </summary>
        public static DateTime ConvertToPacificTime(string seconds)
        {
            DateTime dateInUtc = DateHelper.ConvertToDate(seconds).ToUniversalTime();
            return dateInUtc + (IsUtcTimeInPDT(dateInUtc) ? PdtOffsetFromUtc : PstOffsetFromUtc);
        }
        /// <summary>
        /// Converts Pacific Time to UTC seconds, taking PDT vs. PST into account.
        /// </summary>
        public static string ConvertPacificTimeToUnixTime(DateTime date)
        {
            // strip off the timezone info - all our times stored in PST (-7 or -8).
            DateTime utc = DateTime.SpecifyKind(date, DateTimeKind.Utc) - (IsPacificTimeInPdt(date) ? PdtOffsetFromUtc : PstOffsetFromUtc);
            return DateHelper.ConvertToUnixTime(utc);
        }

        /// <summary>
        /// Does a UTC DateTime fall within PDT or PST?  Note that our database uses PST, so this is 
        /// different than whether pacific time is in daylight savings or not.
        /// </summary>
        private static bool IsUtcTimeInPDT(DateTime utcDate)
        {
            return IsPacificTimeInPdt(utcDate + PstOffsetFromUtc);
        }

        /// <summary>
        /// Returns true if the Pacific Time timezone passed in is in PDT. We store all times in the database as PST,
        /// so this won't advance the clock by an hour if it's in PDT.
        /// </summary>
        private static bool IsPacificTimeInPdt(DateTime pacificDate)
        {
            DateTime begin = NthDayInMonth(2, DayOfWeek.Sunday, 3, pacificDate.Year).AddHours(2);
            DateTime end = NthDayInMonth(1, DayOfWeek.Sunday, 11, pacificDate.Year).AddHours(2);

            return (pacificDate >= begin && pacificDate < end);
        }

        /// <summary>
        /// Get the nth day in a given month, e.g. "second Sunday in March."
        /// </summary>
        private static DateTime NthDayInMonth(int n, DayOfWeek day, int month, int year)
        {
            DateTime candidate = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
            while (candidate.DayOfWeek != day)
            {
                candidate = candidate.AddDays(1);
            }
            return candidate.AddDays(7 * (n - 1));
        }
    }
}
