/*
 * Maps a reply whose single result field is text rather than a number or boolean.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    /// <summary>
    /// Represents an string result for a rest call
    /// </summary>
    public class StringResponse
    {
        [JsonProperty(PropertyName = "result")]
        public string Result { get; set; }
    }
}
