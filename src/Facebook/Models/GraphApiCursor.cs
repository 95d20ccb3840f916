/*
 * Holds the before and after cursor strings from a paged Graph API response.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class GraphApiCursor
    {
        [JsonProperty("after")]
        public string After { get; set; }

        [JsonProperty("before")]
        public string Before { get; set; }
    }
}
