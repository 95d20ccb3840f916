/*
 * Groups three AlertSetting instances, one per notification channel: email, push and the real-time
 * API, as named by their JSON keys.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class AlertSettings
    {
        [JsonProperty(PropertyName = "email")]
        public AlertSetting Email { get; set; }

        [JsonProperty(PropertyName = "push")]
        public AlertSetting Push { get; set; }

        [JsonProperty(PropertyName = "realtime_api")]
        public AlertSetting RealTimeApi { get; set; }
    }
}
