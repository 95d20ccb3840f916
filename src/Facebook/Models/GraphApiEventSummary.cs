/*
 * Wraps the summary object that carries an event's reply counts.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class GraphApiEventSummary
    {
        [JsonProperty("summary")]
        public EventSummary Summary { get; set; }
    }
}
