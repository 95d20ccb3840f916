/*
 * Message and tagged user ids for a check-in, bound from the same JSON keys that Checkin uses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class CheckinData
    {
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "tagged_uids")]
        public List<string> TaggedUserIds { get; set; }
    }
}
