/*
 * Describes one pushpin in a map layout reply: its anchor point, its top-left and bottom-right
 * offsets, and the coordinates it marks.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    public class BingAPIPushPin
    {
        [JsonProperty(PropertyName = "anchor")]
        public BingAPIPoint Anchor { get; set; }

        [JsonProperty(PropertyName = "bottomRightOffset")]
        public BingAPIPoint BottomRight { get; set; }

        [JsonProperty(PropertyName = "topLeftOffset")]
        public BingAPIPoint TopLeft { get; set; }

        /// <summary>
        /// Bound to the JSON key point, even though the property is named MapCenter.
        /// </summary>
        [JsonProperty(PropertyName = "point")]
        public BingAPICoordinates MapCenter { get; set; }
    }
}
