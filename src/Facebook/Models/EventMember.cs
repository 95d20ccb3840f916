/*
 * Records one person's reply to one event, and maps the raw reply text to an RsvpType.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class EventMember
    {
        [JsonProperty(PropertyName = "eid")]
        public string EventId { get; set; }

        public RsvpType RsvpStatus
        {
            get
            {
                // The comparisons are exact and case-sensitive; "unsure" maps to Maybe, and
                // anything else, including null or "Attending", gives NoReply.
                if (RsvpStatusString == "attending")
                    return RsvpType.Attending;
                if (RsvpStatusString == "unsure")
                    return RsvpType.Maybe;
                if (RsvpStatusString == "declined")
                    return RsvpType.Declined;
                return RsvpType.NoReply;
            }
        }

        [JsonProperty(PropertyName = "rsvp_status")]
        public string RsvpStatusString { get; set; }

        [JsonProperty(PropertyName = "uid")]
        public string UserId { get; set; }
    }
}
