/*
 * Binds a user's id, name, picture and cover from JSON, where the cover's source field maps to
 * PictureUrl.
 */
using Newtonsoft.Json;

namespace Facebook.Models.PushNotifications
{
    [JsonObject]
    public class GraphApiCover
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("source")]
        public string PictureUrl { get; set; }
    }

    [JsonObject]
    public class GraphApiUserPictureAndCover
    {
        [JsonProperty("cover")]
        public GraphApiCover Cover { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("picture")]
        public GraphApiUserPicture Picture { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
