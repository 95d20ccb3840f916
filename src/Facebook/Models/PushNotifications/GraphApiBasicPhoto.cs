/*
 * Binds a photo's JSON from.id and source fields.
 */
using Newtonsoft.Json;

namespace Facebook.Models.PushNotifications
{
    [JsonObject]
    public class GraphApiBasicPhotoFrom
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }

    [JsonObject]
    public class GraphApiBasicPhoto
    {
        [JsonProperty("from")]
        public GraphApiBasicPhotoFrom Sender { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }
    }
}
