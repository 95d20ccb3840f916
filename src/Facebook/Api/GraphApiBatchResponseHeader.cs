/*
 * Holds one name and value pair from the header list of a batch reply entry.
 */
#region Arena Imports
using Newtonsoft.Json;

#endregion

namespace Facebook.Api
{
    public class GraphApiBatchResponseHeader
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
