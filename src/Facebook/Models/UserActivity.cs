/*
 * Holds one user activity record, filled either from the JSON fields "active", "src" and "time" or
 * from a binary stream. From Time it derives a timestamp in seconds and a short relative-time
 * label. Read and Write must handle the three strings in the same order.
 */
using System;
using System.IO;
using Facebook.Extensions;
using Facebook.Localization;
using Facebook.Utils;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class UserActivity : IBinarySerializable
    {
        /// <summary>
        /// Gets or sets the active.
        /// </summary>
        /// <value>
        /// The active.
        /// </value>
        [JsonProperty(PropertyName = "active")]
        public string Active { get; set; }
        public ulong EpochTimestamp
        {
            get
            {
                ulong parsedValue;
                // Time is taken as milliseconds, so "1700000000123" becomes 1700000000 seconds. If
                // parsing fails, TryParse leaves 0, and that 0 is returned.
                if (ulong.TryParse(Time, out parsedValue))
                {
                    parsedValue /= 1000;
                }
                return parsedValue;
            }
        }
        public string ShortTime
        {
            get
            {
                // A blank Time yields an empty label before any conversion is attempted.
                if (string.IsNullOrWhiteSpace(Time))
                {
                    return string.Empty;
                }
                var time = Time.ToDateTime();
                var timeSpan = DateTime.Now.Subtract(time.ToLocalTime());

                // Activity older than ten days gets no label, so only recent activity shows a
                // relative time.
                if (timeSpan.TotalDays > 10) 
                {    return string.Empty;
                }
                return time.RelativeTime(); 
            }
        }
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        [JsonProperty(PropertyName = "src")]
        public string Source { get; set; }
        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        [JsonProperty(PropertyName = "time")]
        public string Time { get; set; }

        public void Read(BinaryReader reader)
        {
            // The order Source, Time, Active must match Write, or values land in the wrong
            // properties.
            Source = reader.ReadString();
            Time = reader.ReadString();
            Active = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(Source);
            writer.WriteSafeString(Time);
            writer.WriteSafeString(Active);
        }
    }
}
