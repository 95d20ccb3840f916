/*
 * Wraps the data object that contains a picture URL.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class GraphApiPictureWrapper
    {
        [JsonProperty("data")]
        public GraphApiPicture Picture { get; set; }
    }
}
