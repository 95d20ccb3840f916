/*
 * Groups the map resources of one resource set in a pushpin layout reply.
 */
#region Arena Imports
using Newtonsoft.Json;
using System.Collections.Generic;
#endregion

namespace Facebook.Api
{
    public class BingAPIResourceSet
    {
        [JsonProperty(PropertyName = "resources")]
        public List<BingAPIResource> Resources { get; set; }
    }
}
