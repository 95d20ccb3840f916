using System;
using Facebook.Localization;

namespace Facebook.Utils
{
    public static class DateExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns a relative datetime (e.g. 1 hour ago).
        /// </summary>
        /// <param name="date">DateTime</param>
        /// <returns>The relative date</returns>
        public static string RelativeDateTime(this DateTime date)
        {
            try
            {
                var timeDifference = DateTime.Now.Subtract(date.ToLocalTime());

                // In the last hour? if so show minutes ago
                if (timeDifference.TotalHours < 1)
                {
                    return (timeDifference.TotalMinutes < 1) ? StringLibrary.LabelDateOneSecondAgo : string.Format(StringLibrary.LabelDateXMinutesAgo, Math.Max(timeDifference.Minutes, 2));
                }

                // In the last 24 hours? if so show hours ago
                if (timeDifference.TotalHours < 24)
                {
                    return (timeDifference.TotalHours <= 2) ? StringLibrary.LabelDateOneHourAgo : string.Format(StringLibrary.LabelDateXHoursAgo, Math.Max(timeDifference.Hours, 2));
                }

                if (date.ToLocalTime().Year != DateTime.Now.Year)
                {
                    return date.ToLocalTime().ToString(StringLibrary.LabelTextDateLastYearFormat);
                }

                return date.ToLocalTime().ToString(StringLibrary.LabelTextDateFormat);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a relative datetime (e.g. 1m).
        /// </summary>
        /// <param name="date">DateTime</param>
        /// <returns>The relative date time</returns>
        public static string RelativeTime(this DateTime date)
        {
            try
            {
                // Any unix epochs we should not display time
                if (date == DateExtensions.UnixEpoch)
                {
                    return string.Empty;
                }

                var timeDifference = DateTime.Now.Subtract(date.ToLocalTime());

                // In the last hour? if so show minutes ago
                if (timeDifference.TotalHours < 1)
                {
                    return (timeDifference.TotalMinutes < 1) ? StringLibrary.LabelRelativeTimeOneMinute : string.Format(StringLibrary.LabelRelativeTimeInMinutes, Math.Max(timeDifference.Minutes, 2));
                }

                // In the last 24 hours? if so show hours ago
                if (timeDifference.TotalHours < 24)
                {
                    return (timeDifference.TotalHours <= 2) ? StringLibrary.LabelRelativeTimeOneHour : string.Format(StringLibrary.LabelRelativeTimeInHours, Math.Max(timeDifference.Hours, 2));
                }

                // More than a day ago, just show the days.
                return string.Format(StringLibrary.LabelRelativeTimeInDays, Math.Max((int)Math.Ceiling(timeDifference.TotalDays), 2));
            }
            catch
            {
                return null;
            }
        }
    }
}
