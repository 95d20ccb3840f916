/*
 * Describes one rendered map from a layout reply: the pushpins placed on it, its bounding box as a
 * plain number array, its image height and width, and the coordinates of its centre.
 */
#region Arena Imports
using Newtonsoft.Json;
using System.Collections.Generic;
#endregion

namespace Facebook.Api
{
    public class BingAPIResource
    {
        [JsonProperty(PropertyName = "pushpins")]
        public List<BingAPIPushPin> PushPins { get; set; }

        [JsonProperty(PropertyName = "bbox")]
        public double[] BoundingBox { get; set; }

        [JsonProperty(PropertyName = "imageHeight")]
        public int ImageHeight { get; set; }

        [JsonProperty(PropertyName = "imageWidth")]
        public int ImageWidth { get; set; }

        [JsonProperty(PropertyName = "mapCenter")]
        public BingAPICoordinates MapCenter { get; set; }
    }
}
