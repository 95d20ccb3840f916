/*
 * Wraps an error body that arrives under the result key.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    public class RestErrorResult
    {
        [JsonProperty(PropertyName = "result")]
        public RestErrorResponse ErrorResponse { get; set; }
    }
}
