/*
 * Maps the error body of a REST call: its code and message, the request arguments echoed back as
 * key and value pairs, and extra error data. The code is kept as a string.
 */
#region Arena Imports
using Newtonsoft.Json;
using System.Collections.Generic;
#endregion

namespace Facebook.Api
{
    public class RestErrorResponse
    {
        [JsonProperty(PropertyName = "error_code")]
        public string ErrorCode { get; set; }

        [JsonProperty(PropertyName = "error_msg")]
        public string ErrorMessage { get; set; }

        [JsonProperty(PropertyName = "request_args")]
        public List<RestErrorRequestArg> RequestArgs { get; set; }

        [JsonProperty(PropertyName = "error_data")]
        public string ErrorData { get; set; }
    }
}
