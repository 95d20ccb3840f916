/*
 * Deserializes a JSON object whose data array holds event search results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class EventCollection
    {
	    [JsonProperty(PropertyName = "data")] 
	    public List<EventSearchResult> Data { get; set; }
    }
}
