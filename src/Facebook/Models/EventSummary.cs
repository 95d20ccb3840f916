/*
 * Maps an event's reply counts from JSON: attending, maybe, declined, no-reply and an overall
 * count.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    // ReSharper disable InconsistentNaming
    [JsonObject]
    public class EventSummary
    {
        [JsonProperty("noreply_count")]
        public int NoReplyCount { get; set; }

        [JsonProperty("maybe_count")]
        public int MayBeCount { get; set; }

        [JsonProperty("declined_count")]
        public int DeclinedCount { get; set; }

        [JsonProperty("attending_count")]
        public int AttendingCount{ get; set; }

        /// <summary>
        /// Read straight from the JSON count key, not summed from the four other counts.
        /// </summary>
        [JsonProperty("count")]
        public int Total { get; set; }
    }
    // ReSharper restore InconsistentNaming
}
