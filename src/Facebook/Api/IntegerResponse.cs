/*
 * Maps a reply whose single result field is a number, read as a 64-bit long.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    /// <summary>
    /// Represents an integer result for a rest call
    /// </summary>
    public class IntegerResponse
    {
        [JsonProperty(PropertyName = "result")]
        public long Result { get; set; }
    }
}
