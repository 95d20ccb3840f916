/*
 * Binds a JSON reply whose data array holds Page objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Models
{
    [JsonObject]
    public class PageCollection
    {
        [JsonProperty(PropertyName = "data")]
        public List<Page> Data { get; set; }
    }
}
