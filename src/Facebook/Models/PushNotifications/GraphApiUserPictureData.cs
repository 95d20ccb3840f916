/*
 * Binds picture data: url, and is_silhouette read as a bool.
 */
using Newtonsoft.Json;

namespace Facebook.Models.PushNotifications
{
    [JsonObject]
    public class GraphApiUserPictureData
    {
        [JsonProperty("url")]
        public string PictureUrl { get; set; }

        [JsonProperty("is_silhouette")]
        public bool IsSilhouette { get; set; }
    }
}
