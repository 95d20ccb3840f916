/*
 * Wraps the error object found under the top-level error key of a reply.
 */
#region Arena Imports
using Newtonsoft.Json;
#endregion

namespace Facebook.Api
{
    public class GraphErrorResponse
    {
        [JsonProperty(PropertyName = "error")]
        public GraphError Error { get; set; }
    }
}
