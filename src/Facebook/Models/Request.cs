/*
 * Maps the JSON "uid_from" field of a request row to a string.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Request
    {
        [JsonProperty(PropertyName = "uid_from")]
        public string UidFrom { get; set; }
    }
}
