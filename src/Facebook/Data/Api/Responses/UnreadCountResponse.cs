/*
 * Maps a reply that carries only an unread item count.
 */
using Newtonsoft.Json;

namespace Facebook.Data.Api.Responses
{
    [JsonObject]
    public class UnreadCountResponse
    {
        [JsonProperty(PropertyName = "unread_count")]
        public int UnreadCount { get; set; }
    }
}
