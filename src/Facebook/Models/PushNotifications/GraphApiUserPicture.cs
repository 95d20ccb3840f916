/*
 * Binds a user picture reply's data object.
 */
using Newtonsoft.Json;

namespace Facebook.Models.PushNotifications
{
    [JsonObject]
    public class GraphApiUserPicture
    {
        [JsonProperty("data")]
        public GraphApiUserPictureData Data { get; set; }
    }
}
