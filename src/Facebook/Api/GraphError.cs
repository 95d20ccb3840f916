/*
 * Maps the error object of a service error reply, keeping its type and its message text.
 */
#region Arena Imports
using Newtonsoft.Json;
using System;
#endregion

namespace Facebook.Api
{
    public class GraphError
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
