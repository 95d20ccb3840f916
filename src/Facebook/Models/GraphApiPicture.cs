/*
 * Maps a picture object's url key into Location.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class GraphApiPicture
    {
        [JsonProperty("url")]
        public string Location { get; set; }
    }
}
