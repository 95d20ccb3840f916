/*
 * Maps the top level of a pushpin layout reply: a status code and description, both kept as
 * strings, and the resource sets that hold each map and its pushpins.
 */
#region Arena Imports
using Newtonsoft.Json;
using System.Collections.Generic;
#endregion

namespace Facebook.Api
{
    public class GetPushPinPositionsResponse
    {
        [JsonProperty(PropertyName = "statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty(PropertyName = "statusDescription")]
        public string StatusDescription { get; set; }

        [JsonProperty(PropertyName = "resourceSets")]
        public List<BingAPIResourceSet> ResourceSets { get; set; }
    }
}
