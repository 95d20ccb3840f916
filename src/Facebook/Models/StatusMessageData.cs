/*
 * Wraps a StatusMessage found under the JSON key status.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class StatusMessageData
    {
        [JsonProperty("status")]
        public StatusMessage Status { get; set; }
    }
}
