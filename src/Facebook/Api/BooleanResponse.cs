#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    /// <summary>
    /// Represents an boolean result for a rest call
    /// </summary>
    [JsonObject]
    public class BooleanResponse
    {
        /// <summary>
        /// Gets or sets the boolean response.
        /// </summary>
        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }

    }
}
