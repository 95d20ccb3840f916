/*
 * Binds a send-message reply's tid and id JSON fields to thread and message ids.
 */
using Newtonsoft.Json;

namespace Facebook.Models.Messaging
{
    public class NewMessageResponse
    {
        [JsonProperty(PropertyName = "tid")]
        public string ThreadId { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string MessageId { get; set; }
    }
}
