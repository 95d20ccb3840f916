/*
 * Estimates how far the server clock is from the device clock. It sends a HEAD request and
 * compares the response's Date header with the current UTC time. The first read of TimeOffset
 * starts the request asynchronously. Until the callback finishes, reads return the value persisted
 * under the TimeOffset setting, or zero if there is none. After a successful callback, the static
 * field holds the offset and the setter persists it.
 */
using Facebook.Extensions;
using System;
using System.Globalization;
using System.Net;

namespace Facebook.Utils
{
    public class TimeOffsetHelper
    {
        /// <summary>
        /// Set only by a completed callback, whether or not the Date header parsed.
        /// </summary>
        private static bool isOffsetCalculated = false;
        /// <summary>
        /// Stops repeated reads from starting a second request while one is pending. A WebException
        /// clears it, so the next read retries.
        /// </summary>
        private static bool isRequestInProgress = false;

        private static TimeSpan timeOffset;
        public static TimeSpan TimeOffset
        {
            get
            {
                if (!isOffsetCalculated)
                {
                    if (!isRequestInProgress)
                    {
                        CalculateServerTimeOffset();
                    }

                    TimeSpan tempTimeSpan;
                    // Falls back to the offset saved in an earlier session while the new one is
                    // still being fetched.
                    return (IsoStorageFileExtensions.TryGetApplicationSettingsValue("TimeOffset", out tempTimeSpan)
                        ? tempTimeSpan : default(TimeSpan));
                }

                return timeOffset;
            }
            private set
            {
                timeOffset = value;
                IsoStorageFileExtensions.SetApplicationSettingsValue("TimeOffset", timeOffset);
            }
        }

        public static void CalculateServerTimeOffset()
        {
            isRequestInProgress = true;

            Uri uri = new Uri("https://www.timeserver.example/", UriKind.Absolute);

            var request = WebRequest.Create(uri);
            request.Method = "HEAD";

            request.BeginGetResponse(GetTimeCallback, request);
        }

        private static void GetTimeCallback(IAsyncResult result)
        {
            var request = result.AsyncState as WebRequest;
            if (request != null)
            {
                try
                {
                    // Get response.
                    using (var response = request.EndGetResponse(result))
                    {
                        // Get time.
                        var formatProvider = new CultureInfo("en-gb");

                        DateTime serverTime;
                        if (DateTime.TryParse(response.Headers["Date"], formatProvider, DateTimeStyles.None, out serverTime))
                        {
                            serverTime = serverTime.ToUniversalTime();
                            var nowTime = DateTime.UtcNow;
                            // The offset is positive when the server is ahead. For example, a
                            // server time of 12:00:05 against a device time of 12:00:00 gives +5
                            // seconds.
                            TimeOffset = (serverTime - nowTime);
                        }
                        else
                        {
                            // A missing or unparsable Date header still counts as calculated, with
                            // a zero offset.
                            TimeOffset = TimeSpan.FromSeconds(0);
                        }

                        isRequestInProgress = false;
                        isOffsetCalculated = true;
                    }
                }
                catch (WebException)
                {
                    isRequestInProgress = false;
                }
            }
        }
    }
}
