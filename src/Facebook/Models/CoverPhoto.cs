/*
 * Maps JSON holding a cover object and an id into a Cover and the owning user's Id.
 */
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class CoverPhoto
    {
	    [JsonProperty(PropertyName = "cover")]
        public Cover Cover { get; set; }

		[JsonProperty(PropertyName = "id")]
		public string UserId { get; set; }
    }
}
