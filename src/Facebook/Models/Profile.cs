/*
 * Maps the JSON "can_post" field of a profile row to a boolean.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class Profile
    {
        [JsonProperty(PropertyName = "can_post")]
        public bool CanPost { get; set; }
    }
}
