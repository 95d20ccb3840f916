/*
 * Binds an album's JSON photos.data array to a list of Photo objects.
 */
using System.Collections.Generic;
using Facebook.Models;
using Newtonsoft.Json;

namespace Facebook.Notification.Models
{
    [JsonObject]
    public class GraphApiAlbum
    {
        [JsonProperty("photos")]
        public GraphApiAlbumPhotos Photos { get; set; }
    }

    [JsonObject]
    public class GraphApiAlbumPhotos
    {
        [JsonProperty("data")]
        public List<Photo> Data { get; set; }
    }
}
