/*
 * Wraps the cursors object found in a response's paging section.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class GraphApiEventPaging
    {
        [JsonProperty("cursors")]
        public GraphApiCursor GraphApiCursor { get; set; }
    }
}
