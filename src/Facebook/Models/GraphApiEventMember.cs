/*
 * Maps one event member from JSON: name, RSVP status, id and a nested picture wrapper.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    // ReSharper disable InconsistentNaming
    [JsonObject]
    public class GraphApiEventMember
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rsvp_status")]
        public string RsvpStatus { get; set; }

        [JsonProperty("id")]
        public string UserId { get; set; }

        /// <summary>
        /// The image URL sits two levels down, at PictureWrapper.Picture.Location.
        /// </summary>
        [JsonProperty("picture")]
        public GraphApiPictureWrapper PictureWrapper { get; set; }
    }
    // ReSharper restore InconsistentNaming
}
