/*
 * Holds one hit from an event search, whose times are parsed straight into DateTime by JSON, and
 * converts it into an Event.
 */
using System;
using Facebook.Helpers;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class EventSearchResult
    {
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "end_time")]
        public DateTime EndTime { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string EventId { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public EventSearchResultOwner Owner { get; set; }

        [JsonProperty(PropertyName = "start_time")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Builds an Event holding only the id, name, times, description, host and location; cover,
        /// privacy, venue and RSVP stay at their defaults.
        /// </summary>
        public Event ToEvent()
        {
            // The DateTime values are turned back into Unix-time strings because Event stores its
            // times only as epoch strings.
            var result = new Event
                {
                    EventId = EventId,
                    Name = Name,
                    EpochStartTime = DateHelper.ConvertToUnixTime(StartTime),
                    EpochEndTime = DateHelper.ConvertToUnixTime(EndTime),
                    Description = Description,
                    Host = Owner != null ? Owner.Name : string.Empty,
                    HostId = Owner != null ? Owner.Id : string.Empty,
                    Location = this.Location
                };
            return result;
        }
    }

    /// <summary>
    /// Owner of a search hit; only its id and name are read.
    /// </summary>
    [JsonObject]
    public class EventSearchResultOwner
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
