/*
 * Holds a coordinate pair read from a map reply as a plain number array.
 */
using Newtonsoft.Json;

namespace Facebook.Api
{
    [JsonObject]
    public class BingAPICoordinates
    {
        [JsonProperty(PropertyName = "coordinates")]
        public double[] Coordinates { get; set; }
    }
}
