/*
 * Holds one entry of a batch reply: its HTTP status code, its response headers, and its body,
 * which stays an unparsed JSON string.
 */
#region Arena Imports
using Newtonsoft.Json;
using System.Collections.Generic;
#endregion

namespace Facebook.Api
{
    public class GraphApiBatchResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("headers")]
        public List<GraphApiBatchResponseHeader> Headers { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
